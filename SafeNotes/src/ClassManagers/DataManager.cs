/*
 * Holds one shared TableManager for each note-related model type as static fields, all created
 * when the class is first used, and offers helpers that time a synchronous action or an awaited
 * task with a stopwatch.
 */
using SafeNotes.Models;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SafeNotes.ClassManagers
{
    public static class DataManager
    {
        public static TableManager<Tags> Tags = new TableManager<Tags>();
        public static TableManager<NoteTags> NoteTags = new TableManager<NoteTags>();
        public static TableManager<NoteItem> NoteItem = new TableManager<NoteItem>();
        public static TableManager<NoteImage> NoteImage = new TableManager<NoteImage>();
        public static TableManager<NoteAudio> NoteAudio = new TableManager<NoteAudio>();
        public static TableManager<Notification> Notification = new TableManager<Notification>();

        public static void CalculateTime(Action action, string text = "Action")
        {
            var sp = Stopwatch.StartNew();
            action();
            sp.Stop();
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers, and timing starts only once the
        /// task is passed in, possibly after it began running.
        /// </summary>
        public static async void CalculateTimeAsync(Task task, string text = "Action")
        {
            var sp = Stopwatch.StartNew();
            await task;
            sp.Stop();
        }
    }
}
