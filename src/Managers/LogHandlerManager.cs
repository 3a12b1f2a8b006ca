/*
 * Keeps the text of the most recent Unity log messages, up to MaxQueueLength, by subscribing to
 * Application.logMessageReceived on injection.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class LogHandlerManager
    {
        public const int MaxQueueLength = 10;
        Queue<string> _logQueue = new Queue<string>();

        [Inject]
        void Initialize()
        {
            ListenForLogs();
        }

        private void ListenForLogs()
        {
            Application.logMessageReceived += HandleLog;
        }

        public void HandleLog(string log, string stackTrace, LogType type)
        {
            // Stack trace and log type are dropped. The eleventh message makes the count 11 > 10,
            // so the oldest is removed and ten remain.
            _logQueue.Enqueue(log);

            if (_logQueue.Count > MaxQueueLength)
            {
                _logQueue.Dequeue();
            }
        }

        public string GetLogs()
        {
            // Messages come out oldest first, each followed by a newline; the result is an empty
            // string when nothing is queued.
            string logs = "";

            foreach (string log in _logQueue)
            {
                logs += log + "\n";
            }

            return logs;
        }
    }
}
