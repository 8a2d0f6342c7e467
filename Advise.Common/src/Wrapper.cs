/*
 * Mutable reference holder for a single value of type T.
 */
namespace Advise.Common
{
    public class Wrapper<T>
    {
        public T Object
        {
            get;
            set;
        }
    }
}
