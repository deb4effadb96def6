/*
 * Looks up a runtime entity by its numeric id.
 */
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Service
{
    public interface IBaseEntityService
    {
        IEntity GetEntity(long id);
    }
}
