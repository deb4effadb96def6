/*
 * A data entity exposing its type name and an optional numeric key.
 */
namespace VALRELIO.Runtime.DataObject.Entity
{
    public interface IEntity
    {
        string TypeName { get; }

        long? EntityKey { get; }
    }
}
