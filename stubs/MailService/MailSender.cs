// Stand-in for the mail service that sends the PIN-recovery e-mail (a service not rebuilt): messages are recorded.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MailService
{
    public static class MailStandIn
    {
        public static readonly List<(string To, string Subject, string Body)> Sent = new List<(string, string, string)>();

        public static void Reset() => Sent.Clear();
    }

    public static class MailSender
    {
        public static Task<bool> SendAsync(string to, string subject, string body)
        {
            MailStandIn.Sent.Add((to, subject, body));
            return Task.FromResult(true);
        }
    }
}
