/*
 * A TaskControlItem that carries a key, a data string, and an arbitrary object under a named key.
 * ProcessContextManager builds lists of these, one per executor or per entity. ToTask copies the
 * item's attributes onto a task.
 */
using System;

using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;


namespace VALRELIO.Workflow.ProcessInstances
{
    public class MultiInstanceObject : TaskControlItem
    {
        private string _key;

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        private string _data;

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private string _dataObjectKey;

        public string DataObjectKey
        {
            get { return _dataObjectKey; }
            set { _dataObjectKey = value; }
        }

        private object _dataObject;

        public object DataObject
        {
            get { return _dataObject; }
            set { _dataObject = value; }
        }


        public void ToTask(BaseTask task)
        {
            this.CopyAttributeTo(task, true, false);

            // When the keys already match, Key1 and Data1 are left untouched, even if Data differs
            // from the task's Data1.
            if (string.Equals(Key, task.Key1))
            {
                return;
            }

            task.Key1 = Key;            
            task.Data1 = Data;
        }
    }
}
