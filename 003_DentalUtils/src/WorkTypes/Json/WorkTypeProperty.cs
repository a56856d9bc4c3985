/*
 * Generic ConfigObject subclass that adds only a copy constructor passing the source to the base.
 */
namespace Dental.Utils.WorkTypes.Json
{
    public class WorkTypeProperty<T> : ConfigObject<T>
    {
        public WorkTypeProperty() { }

        public WorkTypeProperty(WorkTypeProperty<T> source) : base(source) { }
    }
}
