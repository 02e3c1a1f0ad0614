/*
 * Stores and reshapes note content through SqlHelper: creating a note with its tag links,
 * switching a note between one text body and a checklist of NoteItem rows, loading items, images
 * and audio, and adding, reordering or removing checklist items. Checklist items travel as an
 * uncompleted and a completed collection, and callers pass those collections back into the editing
 * methods, so the collections and the database rows must stay in step. Turning text back into a
 * checklist depends on the completed-section header line that ConvertCheckBoxesToText writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SafeNotes.Models;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Text;
using SafeNotes.Helpers;
using Xamarin.Essentials;
using SafeNotes.Resources;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Collections.Specialized;
using PCLExt.FileStorage;
using Plugin.LocalNotification;
using System.Timers;

namespace SafeNotes.ClassManagers
{
    class NoteManager
    {
        /// <summary>
        /// The note is saved before the tag loop because each NoteTags row reads note.Id. A null
        /// tags argument creates no links. The two returned item collections start empty.
        /// </summary>
        public ( Note, ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>) CreateNewNote(ObservableRangeCollection<Tags> tags)
		{
            var note = new Note { IsSingleText = true };
            var noteItems = new ObservableRangeCollection<NoteItem>();
            var noteItemsCompleted = new ObservableRangeCollection<NoteItem>();
            SqlHelper.Save(note);

            if (tags != null)
            {
                foreach (var item in tags)
                {
                    SqlHelper.Save(new NoteTags
                    {
                        NoteId = note.Id,
                        TagId = item.Id
                    });
                }
            }

            return ( note, noteItems, noteItemsCompleted );
		}

		public string ConvertCheckBoxesToText(Note note)
		{
			// Each uncompleted item adds one line and its row is deleted, so afterwards the note
			// has no checklist rows. note.Text is cleared here but not filled in, so the caller
			// must store the returned string. For example, uncompleted "milk" and "eggs" plus
			// completed "bread" give milk, eggs, a blank line, the CompletedTasks header with a
			// colon, then bread.
			var uncompletedItems = SqlHelper.GetAll<NoteItem>().Where(x => x.NoteId == note.Id && !x.IsCompleted).OrderBy(x => x.Order).ThenBy(x => x.CreatedAt).ToList();
			int checklistItems = 0;
			note.Text = "";

			var builder = new StringBuilder();
			foreach (var item in uncompletedItems)
			{
				// A newline is added only before the second and later lines, so the text has no
				// leading or trailing line break.
				if (checklistItems != 0)
				{
					builder.Append(Environment.NewLine);
				}
				
				builder.Append(item.Text);
				checklistItems++;

				SqlHelper.Delete(item);
			}

			var completedItems = SqlHelper.GetAll<NoteItem>().Where(x => x.NoteId == note.Id && x.IsCompleted).OrderBy(x => x.Order).ThenBy(x => x.CreatedAt).ToList();
			if (completedItems.Any())
			{
				// The blank line between sections is added only when uncompleted lines came first;
				// with only completed items, the text starts with the header.
				if (checklistItems != 0)
				{
					builder.Append(Environment.NewLine + Environment.NewLine);
				}

				builder.Append(AppResources.CompletedTasks + ":");

				foreach (var item in completedItems)
				{
					builder.Append(Environment.NewLine);
					builder.Append(item.Text);
					checklistItems++;

					SqlHelper.Delete(item);
				}
			}
			return builder.ToString();
		}

		internal ( List<NoteItem>, List<NoteItem>) ConvertTextToCheckboxes(Note note)
		{
			var noteItems = new List<NoteItem>();
			var completedNoteItems = new List<NoteItem>();
			// The text is split only on Environment.NewLine, so text that uses other line endings
			// stays as one line.
			var textList = note.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
			int order = 0;

			bool isCompleted = false;
			foreach (var line in textList)
			{
				// Once the header line is seen, every later line is marked completed. The header
				// itself and blank lines create no item, and Order counts only the items created,
				// so "a", "", header, "b" gives a at 0 (uncompleted) and b at 1 (completed).
				if (line.Equals(AppResources.CompletedTasks + ":"))
					isCompleted = true;
				if (!string.IsNullOrWhiteSpace(line) && !line.Equals(AppResources.CompletedTasks + ":"))
				{
					var item = new NoteItem
					{
						NoteId = note.Id,
						Text = line,
						Order = order++,
						IsCompleted = isCompleted
					};

					SqlHelper.Save(item);
					
					if (!item.IsCompleted)
						noteItems.Add(item);
					else
					{
						completedNoteItems.Add(item);
					}
				}
			}

			return ( noteItems, completedNoteItems );
		}

		internal ( ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteItem>, ObservableRangeCollection<NoteImage>, ObservableRangeCollection<NoteAudio> ) LoadNoteData(Note note)
		{
            // Each item's notification is found by scanning all Notification rows, once per item.
            // An item counts as expired when its notification time is earlier than now.
            var items = SqlHelper.GetAll<NoteItem>().Where(x => x.NoteId == note.Id).OrderBy(x => x.Order).ThenBy(x => x.CreatedAt).ToList();
            foreach (var item in items)
            {
                item.NoteItemNotification = SqlHelper.GetAll<Notification>().FirstOrDefault(x => x.NoteItemId == item.Id);
                item.IsNotificationExpired = item.NoteItemNotification != null ? item.NoteItemNotification.NotificationTime.Value < DateTime.Now : false;
            }

            // Both collections keep the Order-then-CreatedAt sort from the query above.
            var uncompletedItems = new ObservableRangeCollection<NoteItem> ( items.Where(x => !x.IsCompleted));
			var completedItems = new ObservableRangeCollection<NoteItem>(items.Where(x => x.IsCompleted));
			var noteImages = new ObservableRangeCollection<NoteImage>();
			var noteAudios = new ObservableRangeCollection<NoteAudio>();

			var images = SqlHelper.GetAll<NoteImage>().Where(x => x.NoteId == note.Id)
					.OrderBy(x => x.CreatedAt).ToList();
			noteImages.AddRange(images, NotifyCollectionChangedAction.Add);

			var audios = SqlHelper.GetAll<NoteAudio>().Where(x => x.NoteId == note.Id)
					.OrderBy(x => x.CreatedAt).ToList();
			noteAudios.AddRange(audios, NotifyCollectionChangedAction.Add);

			return ( uncompletedItems, completedItems, noteImages, noteAudios );
		}

		/// <summary>
		/// Only the display fields are copied. The copy has no Id set and is not saved, and its
		/// items, images and audio are not copied.
		/// </summary>
		public Note CopyNote(Note note)
		{
			var newNote = new Note
			{
				Title = note.Title,
				IsSingleText = note.IsSingleText,
				Text = note.Text,
				BackgroundColor = note.BackgroundColor,
				IsPreferred = note.IsPreferred,
			};

			return newNote;
		}

		public IEnumerable<MyColor> GetAvailableColors()
        {
			return Utils.GetAvailableColors();
        }

		public async Task ImportText(Note note)
        {
			try
			{
				var fileData = await FilePicker.PickAsync();
				if (fileData != null)
				{
					// The check accepts any file name that contains ".txt" anywhere.
					if (!fileData.FileName.Contains(".txt"))
					{
						await Task.Delay(100);
						UserDialogs.Instance.Alert(AppResources.You_can_only_import_text_files, null, null);
						return;
					}

					// The title becomes the full picked file name, extension included. The bytes
					// are decoded with Encoding.Default.
					note.Title = fileData.FileName;
					using var stream = await fileData.OpenReadAsync();
					var data = Utils.StreamToBytes(stream);

					note.Text = Encoding.Default.GetString(data);
				}
			}
			catch(Exception ex)
            {
				// Any failure, whether picking, opening or reading, ends in this alert, and the
				// note keeps whatever fields were already set.
				await Task.Delay(100);
				UserDialogs.Instance.Alert(AppResources.Cannot_import_this_file, null, null);
            }
		}

		public async Task ShareNote(Note note, ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted)
        {
			try
			{
				// A checklist note is shared even when its title and text are empty. Only a
				// single-text note with neither title nor text gets the toast instead.
				if (!string.IsNullOrEmpty(note.Title) || !string.IsNullOrEmpty(note.Text) || !note.IsSingleText)
				{
					var stringBuilder = new StringBuilder();

					if (!string.IsNullOrEmpty(note.Title))
					{
						stringBuilder.Append(note.Title + Environment.NewLine + Environment.NewLine);
					}
					if (note.IsSingleText && !string.IsNullOrEmpty(note.Text))
					{
						stringBuilder.Append(note.Text + Environment.NewLine);
					}
					
					if (!note.IsSingleText)
                    {
						if (noteItems.Any())
						{
							stringBuilder.Append(Environment.NewLine + AppResources.ToDo + ":" + Environment.NewLine);

							foreach (var item in noteItems)
								stringBuilder.Append($"{item.Text}{Environment.NewLine}");
						}
						
						if (noteItemsCompleted.Any())
						{
							stringBuilder.Append(Environment.NewLine + AppResources.Done + ":" + Environment.NewLine);

							foreach (var item in noteItemsCompleted)
								stringBuilder.Append($"{item.Text}{Environment.NewLine}");
						}
					}

                    // The closing line is added to every shared note.
                    stringBuilder.Append(Environment.NewLine + "Generated with Safe Notes");

                    await Share.RequestAsync(new ShareTextRequest
					{
						Text = stringBuilder.ToString(),
						Title = AppResources.My_note,
						Subject = note.Title ?? ""
					});
				}
				else
                {
					UserDialogs.Instance.Toast(AppResources.You_cannot_share_an_empty_note__You_have_so_many_things_to_write__Do_it_and_then_share_it);
				}
			}
			catch(Exception ex)
            {
				Analytics.TrackEvent("Exception NoteViewModel_TapOnShare", new Dictionary<string, string> { { "Exception", ex.Message ?? ""} });
				UserDialogs.Instance.Toast(AppResources.Cannot_share_your_note_right_now_);
			}
		}

        public void RemoveNoteItem(NoteItem currentItem, ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted)
        {
            // The item row is deleted first. Then the first notification linked to it is removed
            // both from storage and from the scheduled notifications, using its NotificationId.
            SqlHelper.Delete(currentItem);

            // remove notification
            var notification = SqlHelper.GetAll<Notification>().FirstOrDefault(x => x.NoteItemId == currentItem.Id);
            if (notification != null)
            {
                SqlHelper.Delete(notification);
                NotificationCenter.Current.Cancel(notification.NotificationId);
            }

            // The collection is picked from IsCompleted, so the flag must match the collection
            // that actually holds the item.
            if (!currentItem.IsCompleted)
				noteItems.Remove(currentItem);
			else
				noteItemsCompleted.Remove(currentItem);
		}

		public NoteItem AddNewNoteItem(Note note, ObservableRangeCollection<NoteItem> noteItems)
        {
			// Every existing item in noteItems leaves edit mode and is saved, so the new item is
			// the only one of these in edit mode.
			foreach (var item in noteItems)
			{
				item.IsInEditMode = false;
				SqlHelper.Save(item);
			}

			// The highest Order among all of the note's items, completed ones included, plus one.
			// With orders 0 to 3 the new item gets 4; with no items the fallback 0 gives 1.
			var orderIndex = SqlHelper.GetAll<NoteItem>().Where(x => x.NoteId == note.Id).OrderByDescending(x => x.Order).FirstOrDefault()?.Order ?? 0;
			var newNoteItem = new NoteItem
			{
				NoteId = note.Id,
				Text = "",
				Order = orderIndex + 1,
				IsInEditMode = true
			};

			SqlHelper.Save(newNoteItem);

			noteItems.Add(newNoteItem);

			return newNoteItem;
		}

		public void ReOrderItems(ObservableRangeCollection<NoteItem> noteItems)
		{
			// Items are renumbered from 0 in collection order, and only those whose Order changed
			// are saved. For example, orders 2, 5, 7 become 0, 1, 2 with three saves.
			int orderNumber = 0;
			foreach (var item in noteItems)
			{
				if (item.Order != orderNumber)
				{
					item.Order = orderNumber;
					SqlHelper.Save(item);
				}

				orderNumber++;
			}
		}
	}
}
