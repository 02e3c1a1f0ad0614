/*
 * Describes one backup's contents: lists of notes, note items, tags, note-tag links, images and
 * audio, plus a file name of the form SafeNotesBackup_ddMMyyyy_HHmm_n.snb stamped from the local
 * clock. ChangeName bumps n and rebuilds the name from the current time, and GetFileName places
 * that name under the app data directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    [Preserve(AllMembers = true)]
    public class BackupFile
    {
        private int _num = 1;

        public BackupFile()
        {
            Name = string.Format("SafeNotesBackup_{0:ddMMyyyy}_{1:HHmm}_{2}.snb", DateTime.Now, DateTime.Now, _num);
            CreatedAt = DateTime.Now;
        }

        [Localizable(false)]
        public string Name { get; set; }
        public DateTime CreatedAt { get; set; }
        public List<Note> Notes { get; set; }
        public List<NoteItem> NoteItems { get; set; }
        public List<Tags> Tags { get; set; }
        public List<NoteTags> NoteTags { get; set; }
        public List<NoteImage> NoteImages { get; set; }
        public List<NoteAudioB> NoteAudio { get; set; }

        public void ChangeName()
        {
            // The counter starts at 1 from its field initializer, so the first call produces
            // suffix 2 and each later call adds one more.
            _num = _num + 1;
            Name = string.Format("SafeNotesBackup_{0:ddMMyyyy}_{1:HHmm}_{2}.snb", DateTime.Now, DateTime.Now, _num);

        }

        public string GetFileName()
            => Path.Combine(FileSystem.AppDataDirectory, Name);
    }
}
