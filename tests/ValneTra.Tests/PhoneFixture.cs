using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Device;
using ValneTra.BusinessLayer;
using Xunit;

namespace ValneTra.Tests
{
    /// <summary>
    /// The app on the device stand-in, installed afresh, with the web service stand-in in-process.
    /// </summary>
    public abstract class PhoneFixture : IDisposable
    {
        protected readonly ServerFixture Server = new ServerFixture();
        /// <summary>
        /// Not readonly, because a test may call Start again to restart the app.
        /// </summary>
        protected Phone Phone;

        protected PhoneFixture()
        {
            this.Phone = this.Start();
        }

        /// <summary>Starts the app as a new process does: the Facade singleton is made anew.</summary>
        protected Phone Start()
        {
            // The field is found by name. If it is renamed, GetField returns null and this throws.
            typeof(Facade).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The device data sits in the fixture's new temp folder, so every fixture starts with
            // none.
            return new Phone(Path.Combine(this.Server.Folder, "device"));
        }

        /// <summary>Runs the commands; each must leave the app running.</summary>
        protected string Do(params string[] commands)
        {
            // Only the last command's output is returned. It is empty when no command is given.
            string output = string.Empty;
            foreach (var command in commands)
            {
                output = this.Phone.Execute(command);
                Assert.DoesNotContain("crash", output);
            }
            return output;
        }

        protected string LogIn()
        {
            return this.Do("type txtUser " + ServerFixture.Mail, "type txtPass " + ServerFixture.Pass, "tap btnLogin");
        }

        protected JsonArray PushTokens
        {
            // A missing key yields an empty array. A non-array value throws on the cast.
            get { return (JsonArray)this.Server.Data["pushTokens"] ?? new JsonArray(); }
        }

        /// <summary>Waits for work the app does outside its UI thread and services.</summary>
        protected static void WaitFor(Func<bool> condition)
        {
            // Up to 100 tries, 50 ms apart, about 5 s in all. A final check follows the last
            // sleep.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public void Dispose()
        {
            this.Server.Dispose();
        }
    }
}
