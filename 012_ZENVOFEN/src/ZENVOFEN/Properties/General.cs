/*
 * An empty class whose constructor does nothing; it holds no state.
 */
namespace ZENVOFEN.Properties
{
    class General
    {
        public General()
        {
        }
    }
}
