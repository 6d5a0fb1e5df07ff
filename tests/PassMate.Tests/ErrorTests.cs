/*
 * Checks the error page, the about page, and the serialized form of exceptions. The two job tests
 * run Phone on one data folder, first to set the PIN and then to unlock and act. The first forces
 * an error from a deep link, tombstones the app and checks that the error page comes back on the
 * next run. The last throws a three-level exception chain, round-trips it through
 * DataContractSerializer and compares every level.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using aFx;
using Xunit;

namespace PassMate.Tests
{
    public class ErrorTests
    {
        const string SetPin = "type HiddenPin 1234; type HiddenConfirmPin 1234; tap save";
        const string Unlock = "tap 1; tap 2; tap 3; tap 4";

        [Fact]
        public void AnUnhandledErrorShowsTheErrorPageWhichMailsItAndComesBackAfterTombstone()
        {
            using (var phone = new Phone())
            {
                phone.Run(SetPin);
                // Starting straight at EditNamePage, cancel has no page to return to, which leads
                // to ErrorPage; "tombstone" then ends this run.
                var before = phone.Run(Unlock + "; tap cancel; tombstone", "/Views/Edit/EditNamePage.xaml");
                // The next run on the same data folder shows the error page again once unlocked.
                // Back from it closes the app.
                var after = phone.Run(Unlock + "; tap email support; back");

                Assert.Contains("=== /Views/ErrorPage.xaml ===\nUnable to cancel name. Nothing to go back to.", before);
                Assert.Contains("=== /Views/ErrorPage.xaml ===\nUnable to cancel name. Nothing to go back to.", after);
                Assert.Contains("subject: Whiskers Support", after);
                Assert.Contains("message: Unable to cancel name. Nothing to go back to.", after);
                Assert.Contains("the app closed", Phone.Last(after));
            }
        }

        [Fact]
        public void TheAboutPageShowsTheIconAndMailsSupport()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(SetPin + "; tap all; tap about; tap email support");

                Assert.Contains("=== /Views/InfoPage.xaml ===\nWhiskers\nimage /Images/Whiskers173x173.png", output);
                Assert.Contains("subject: Whiskers Support", output);
            }
        }

        [Fact]
        public void ASerializableExceptionKeepsMessageStackTraceAndInnerChain()
        {
            Exception thrown = null;
            try
            {
                try
                {
                    try { throw new InvalidOperationException("innermost"); }
                    catch (Exception e) { throw new aFx.ApplicationException("inner", e); }
                }
                catch (Exception e) { throw new aFx.ApplicationException("outer", e); }
            }
            catch (Exception e) { thrown = e; }

            var serializer = new DataContractSerializer(typeof(SerializableException));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new SerializableException(thrown));
            stream.Position = 0;
            var kept = (SerializableException)serializer.ReadObject(stream);

            // The loop walks both chains together; the final Assert.Null proves the copy is no
            // deeper than the original.
            for (var ex = thrown; ex != null; ex = ex.InnerException, kept = kept.InnerException)
            {
                Assert.Equal(ex.Message, kept.Message);
                Assert.Equal(ex.StackTrace, kept.StackTrace);
                // Every level was thrown, so each has a stack trace, and the equality above can't
                // pass on two nulls.
                Assert.NotNull(ex.StackTrace);
            }
            Assert.Null(kept);
        }
    }
}
