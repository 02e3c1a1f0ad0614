// Stand-in for Acr.UserDialogs (not served here): dialogs answered from a queue, records what is shown.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum DialogKind
    {
        Alert,
        Confirm,
        ActionSheet,
        Toast,
        ShowLoading,
        HideLoading
    }

    /// <summary>What the person answers (queues a test fills) and what the app showed.</summary>
    public static class DialogStandIn
    {
        /// <summary>Answers to ConfirmAsync: true = OK, false = Cancel.</summary>
        public static readonly Queue<bool> ConfirmAnswers = new Queue<bool>();

        /// <summary>Answers to ActionSheetAsync: the text of the button the person taps.</summary>
        public static readonly Queue<string> ActionSheetAnswers = new Queue<string>();

        /// <summary>Everything shown, in order. Options: the tappable texts given (nulls left out). Background work adds to it while a test reads it.</summary>
        public static readonly ConcurrentQueue<(DialogKind Kind, string Title, string Message, string[] Options)> Shown =
            new ConcurrentQueue<(DialogKind Kind, string Title, string Message, string[] Options)>();

        public static void Reset()
        {
            ConfirmAnswers.Clear();
            ActionSheetAnswers.Clear();
            while (Shown.TryDequeue(out _))
            {
            }
        }

        internal static void Record(DialogKind kind, string title, string message, params string[] options)
        {
            Shown.Enqueue((kind, title, message, options.Where(o => o != null).ToArray()));
        }

        internal static T Answer<T>(Queue<T> queue, DialogKind kind, string text)
        {
            if (queue.Count == 0)
            {
                throw new InvalidOperationException($"No answer queued in DialogStandIn for the {kind} \"{text}\".");
            }
            return queue.Dequeue();
        }
    }

    public class ToastConfig
    {
        public static System.Drawing.Color DefaultBackgroundColor { get; set; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Called by the Android head with its Activity; nothing to attach to here.</summary>
        public static void Init(object activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }
        }

        public void Alert(string message, string title = null, string okText = null)
        {
            DialogStandIn.Record(DialogKind.Alert, title, message, okText);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            DialogStandIn.Record(DialogKind.Confirm, title, message, okText, cancelText);
            // Unlike the real dialog, which waits for the person to tap, this returns at once with
            // the next queued answer and throws InvalidOperationException when no answer is
            // queued.
            return Task.FromResult(DialogStandIn.Answer(DialogStandIn.ConfirmAnswers, DialogKind.Confirm, message));
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var options = (buttons ?? new string[0]).Concat(new[] { destructive, cancel }).ToArray();
            DialogStandIn.Record(DialogKind.ActionSheet, title, null, options);
            cancelToken?.ThrowIfCancellationRequested();
            // The answer comes from the queue rather than from a tap, and it must be one of the
            // listed buttons, the destructive text or the cancel text, or this throws.
            var answer = DialogStandIn.Answer(DialogStandIn.ActionSheetAnswers, DialogKind.ActionSheet, title);
            if (answer == null || !options.Contains(answer))
            {
                throw new InvalidOperationException($"\"{answer}\" is not a choice of the action sheet \"{title}\".");
            }
            return Task.FromResult(answer);
        }

        public void Toast(string message)
        {
            DialogStandIn.Record(DialogKind.Toast, null, message);
        }

        /// <summary>
        /// This only records the call: no progress dialog is shown, unlike the real library.
        /// </summary>
        public void ShowLoading(string title = null)
        {
            DialogStandIn.Record(DialogKind.ShowLoading, title, null);
        }

        public void HideLoading()
        {
            DialogStandIn.Record(DialogKind.HideLoading, null, null);
        }
    }
}
