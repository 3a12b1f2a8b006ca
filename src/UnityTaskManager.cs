using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The task manager: the object that steps every task (CatCafe.Managers.UnityTaskManager.Task)
/// once a frame, in the order of its list. It is made on first use and kept across scene loads.
/// Code outside CatCafe.Managers names tasks as UnityTaskManager.Task, the nested class below.
/// </summary>
public class UnityTaskManager : MonoBehaviour
{
    private static UnityTaskManager _instance;
    private readonly List<CatCafe.Managers.UnityTaskManager.Task> _tasks = new List<CatCafe.Managers.UnityTaskManager.Task>();

    internal static UnityTaskManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject managerObject = new GameObject("UnityTaskManager");
                DontDestroyOnLoad(managerObject);
                _instance = managerObject.AddComponent<UnityTaskManager>();
            }
            return _instance;
        }
    }

    internal void Add(CatCafe.Managers.UnityTaskManager.Task task, bool addToStartOfList)
    {
        if (addToStartOfList)
        {
            _tasks.Insert(0, task);
        }
        else
        {
            _tasks.Add(task);
        }
    }

    internal void Remove(CatCafe.Managers.UnityTaskManager.Task task)
    {
        _tasks.Remove(task);
    }

    private void Update()
    {
        // A copy, since tasks end, stop others or start new ones while they are stepped; a task
        // started this frame has already had its first step.
        foreach (CatCafe.Managers.UnityTaskManager.Task task in _tasks.ToArray())
        {
            if (task.Running)
            {
                task.Step();
            }
        }
    }

    public class Task : CatCafe.Managers.UnityTaskManager.Task
    {
        public Task(IEnumerator routine, bool autoStart = true) : base(routine, autoStart, false)
        {
        }

        private Task(IEnumerator routine, bool autoStart, bool addToStartOfList) : base(routine, autoStart, addToStartOfList)
        {
        }

        public new static Task Create(IEnumerator routine, bool addToStartOfList = false)
        {
            return new Task(routine, true, addToStartOfList);
        }
    }
}
