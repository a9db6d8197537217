/*
 * Public-field record of one synchronization run: its type, outcome, content, result, time, and
 * counters for added, edited, unchanged, failed and synced items.
 */
using System;
namespace Dornelor
{
    public class SyncLog
    {
        public int ID;
        public string Type;
        /// <summary>
        /// Defaults to 成功 until something assigns it.
        /// </summary>
        public string State = "成功";
        public string Content;
        public string Result;
        public string Time;

        public decimal SuccessNum;
        public decimal SuccessAddNum;
        public decimal SuccessEditNum;

        public decimal NoChangedNum;
        public decimal FailNum;
        public decimal SyncedNum;
    }
}
