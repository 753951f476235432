/*
 * Carries an integer argument, a LatestMampVersion and an IModel data context together.
 */
namespace ZENVOFEN.Model
{
    public class VersionResultComplex
    {
        public int argument { get; set; }
        public LatestMampVersion version { get; set; }
        public Infrastructure.Services.IModel dataContext { get; set; }
    }
}
