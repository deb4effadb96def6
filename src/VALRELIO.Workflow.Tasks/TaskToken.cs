/*
 * Models a token that belongs to one Task, records the task it came from and, once consumed, the
 * task that took it. The Task setter keeps each owning task's Tokens list in step with the token.
 * CopyTo rebuilds the token against a copied task graph, and Consume marks it spent and links its
 * source as a predecessor.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A token travelling along a sequence flow (Owner = the flow's code) from FromTask; the unit it starts consumes it.
    /// </summary>
    public class TaskToken
    {
        private Task _task;

        public TaskToken(bool init)
        {
            if (!init)
                return;
            ID = Guid.NewGuid().ToString();
            Active = true;
        }

        public string ID { get; set; }

        public string Owner { get; set; }

        [JsonIgnore]
        public Task Task
        {
            get { return _task; }
            set
            {
                // The token is first removed from its old task's list, so it is never listed under
                // two tasks at once; assigning null only detaches it.
                if (_task != null)
                    _task.Tokens.Remove(this);
                _task = value;
                if (_task != null)
                    _task.Tokens.Add(this);
            }
        }

        [JsonIgnore]
        public Task FromTask { get; set; }

        [JsonIgnore]
        public Task Consumer { get; private set; }

        public bool Active { get; private set; }

        public List<TaskVariable> Variables { get; } = new List<TaskVariable>();

        public void AddVariable(TaskVariable variable)
        {
            // Any variable with the same name is replaced, so names stay unique: adding x twice
            // keeps only the second x.
            Variables.RemoveAll(v => v.Name == variable.Name);
            Variables.Add(variable);
        }

        internal void CopyTo(Task task, Dictionary<Task, Task> map)
        {
            TaskToken copy = new TaskToken(false) { ID = ID, Owner = Owner, Active = Active };
            // map takes each old task to its copy; a FromTask or Consumer missing from map makes
            // the Dictionary indexer throw KeyNotFoundException.
            copy.FromTask = FromTask == null ? null : map[FromTask];
            copy.Consumer = Consumer == null ? null : map[Consumer];
            copy.Variables.AddRange(Variables);
            // This is set last, through the Task setter, so the finished copy joins the new task's
            // Tokens list.
            copy.Task = task;
        }

        /// <summary>
        /// The task the token started consumes it: FromTask becomes one of its predecessors.
        /// </summary>
        public void Consume(Task consumer)
        {
            Consumer = consumer;
            Active = false;
            // A null consumer still marks the token inactive but links no predecessor.
            if (consumer != null && FromTask != null)
                consumer.AddPrevTask(FromTask);
        }
    }
}
