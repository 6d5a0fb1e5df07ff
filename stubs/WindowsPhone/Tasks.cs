// Stand-in for the Windows Phone platform: launchers; the phone prints what they hand it.
using System;

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public void Show()
        {
            Console.Out.Write("e-mail to: " + To + "\nsubject: " + Subject + "\n" + Body + "\n");
        }
    }
}
