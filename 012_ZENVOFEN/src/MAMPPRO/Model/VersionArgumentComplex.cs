/*
 * Pairs an integer argument with an IModel data context in one object.
 */
namespace ZENVOFEN.Model
{
    public class VersionArgumentComplex
    {
        public int argument { get; set; }
        public Infrastructure.Services.IModel dataContext { get; set; }
    }
}
