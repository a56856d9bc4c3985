/*
 * Declares an empty class whose parameterless constructor does nothing.
 */
namespace AppResources
{
    public class DummyResource
    {
        public DummyResource()
        {

        }
    }
}
