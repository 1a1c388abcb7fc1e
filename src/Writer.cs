/*
 * Declares Writer, an empty class whose constructor does nothing.
 */
namespace JPEGEnhancer
{
    class Writer
    {
        public Writer()
        {

        }
    }
}
