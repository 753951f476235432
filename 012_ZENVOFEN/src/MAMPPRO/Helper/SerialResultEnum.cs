/*
 * Names four serial-check results, numbered 0 to 3, with Ok (0) as the default value.
 */
using System.Security.Cryptography;
namespace MAMPPRO.Helper
{
    public enum SerialResultEnum
    {
        Ok=0,
        Trial=1,
        TrialExpired=2,
        SerialNotValid=3
    }
}
