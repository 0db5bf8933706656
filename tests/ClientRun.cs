/*
 * Runs the client's own Main on a separate STA thread inside the test process, after writing a
 * config that points it at a fresh home folder and at a local folder used as the repository, and
 * waits until the main window is visible. A background watcher polls Application.OpenForms every
 * 100 ms and handles each newly visible form once. For a message box it records the text and
 * answers from Answers, or with a default; for another form it runs the next action that When
 * queued for that type name. Tests read private fields and call private methods through Field and
 * Call, and reach the UI thread through OnUi and Menu. Dispose stops the watcher, asks the
 * application to exit and waits up to 20 seconds for it.
 */
using com.quasato;
using com.quasato.util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// The client started in this process through its own Main, with a QuasaTo folder of its own
    /// (app.properties beside the tests) and a folder repository. What the user would do in a dialog
    /// is queued per form type and done when that form shows; message boxes are answered from a
    /// queue (Yes or OK when it is empty) and their texts kept.
    /// </summary>
    sealed class ClientRun : IDisposable
    {
        public readonly string Home = TestSupport.NewFolder();
        /// <summary>
        /// Not readonly, so the prepare callback can replace it with a shared folder before the
        /// config is written.
        /// </summary>
        public string Repo = TestSupport.NewFolder();
        /// <summary>
        /// Written by the watcher thread and read by tests, so every access locks the list itself;
        /// it also collects exceptions thrown by queued actions.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// One answer is taken per message box, in the order the boxes show.
        /// </summary>
        public readonly ConcurrentQueue<DialogResult> Answers = new ConcurrentQueue<DialogResult>();
        /// <summary>
        /// Keyed by the form type's short name; each queued action is used once, first in first
        /// out, so two When calls for one type handle two successive showings.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<Action<Form>>> actions = new ConcurrentDictionary<string, ConcurrentQueue<Action<Form>>>();
        /// <summary>
        /// Touched only by the watcher thread; it keeps one showing from being handled twice.
        /// </summary>
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly Thread ui;
        private readonly Thread watcher;
        /// <summary>
        /// Volatile, so the watcher loop sees the stop set by Dispose on the test thread.
        /// </summary>
        private volatile bool running = true;

        public string QuasaTo { get { return Path.Combine(Home, "QuasaTo"); } }

        public ClientRun(string language = "en", string uuid = null, Action<ClientRun> prepare = null)
        {
            // Runs before anything is written, so it can swap Repo or create folders the client
            // must find at start.
            if (prepare != null) prepare(this);
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.properties"), "okm.folder.path=" + Home + "\n");
            ConfigXML conf = new ConfigXML(QuasaTo, Program.OKM_VERSION);
            conf.setHost(Repo);
            conf.setUser("user");
            conf.setPassword("secret");
            conf.setOkmDigitalSignatureLanguage(language);
            conf.CreateConfigurationFile();
            // mainForm is static, so it is reset here; otherwise the wait below could see the
            // previous run's window.
            Program.mainForm = null;
            string[] args = uuid == null ? new string[0] : new[] { uuid };
            // Main is non-public, so it is found by reflection; args is wrapped in an object array
            // so that it is passed as Main's one string[] parameter.
            ui = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }));
            // Windows Forms needs a single-threaded apartment for its UI thread.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Wait(() => Program.mainForm != null && Program.mainForm.IsHandleCreated && Program.mainForm.Visible);
            // A background thread does not keep the process alive if Dispose is never reached.
            watcher = new Thread(Watch) { IsBackground = true };
            watcher.Start();
        }

        public static T Field<T>(object target, string name)
        {
            // Only the runtime type's own fields are searched, so private fields declared in a
            // base class are not found; an unknown name makes GetField return null and the cast or
            // GetValue then throws.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        public static void Call(object target, string name, params object[] args)
        {
            // Exceptions from the called method arrive wrapped in a TargetInvocationException.
            target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Does the action on the next form of that type name that shows.
        /// </summary>
        public void When(string formType, Action<Form> action)
        {
            actions.GetOrAdd(formType, t => new ConcurrentQueue<Action<Form>>()).Enqueue(action);
        }

        public T OnUi<T>(Func<T> func)
        {
            // Invoke blocks until the delegate has run on the UI thread and returns its result as
            // object.
            return (T)Program.mainForm.Invoke(func);
        }

        public void OnUi(Action action)
        {
            Program.mainForm.Invoke(action);
        }

        /// <summary>
        /// Clicks a menu item of the main form, on the UI thread, without waiting for a dialog it opens.
        /// </summary>
        public void Menu(string item)
        {
            // BeginInvoke returns at once, so a modal dialog opened by the click does not block
            // the test; the watcher deals with that dialog.
            Program.mainForm.BeginInvoke(new Action(() => Field<ToolStripMenuItem>(Program.mainForm, item).PerformClick()));
        }

        public static void Wait(Func<bool> condition, int seconds = 60)
        {
            // Polls every 100 ms and checks the time only after a false result, so the condition
            // is evaluated at least once before a TimeoutException.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("The client did not get there in time.");
                Thread.Sleep(100);
            }
        }

        private void Watch()
        {
            while (running)
            {
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    // The collection can change on the UI thread during enumeration; the loop then
                    // retries at once without sleeping.
                    continue;
                }
                foreach (Form form in forms)
                {
                    if (!form.Visible || !form.IsHandleCreated || seen.Contains(form)) continue;
                    string type = form.GetType().Name;
                    ConcurrentQueue<Action<Form>> queue;
                    Action<Form> action;
                    if (type == "MessageBoxForm")
                    {
                        seen.Add(form);
                        lock (Messages) Messages.Add(Field<string>(form, "msgbox_text"));
                        DialogResult answer;
                        // With no queued answer, a Yes/No box gets Yes and every other button set
                        // gets OK, so an OKCancel box is accepted.
                        if (!Answers.TryDequeue(out answer))
                        {
                            MessageBoxButtons buttons = Field<MessageBoxButtons>(form, "msgbox_buttons");
                            answer = buttons == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK;
                        }
                        // Setting DialogResult on a modal form closes it; this is done on the
                        // form's own thread.
                        form.BeginInvoke(new Action(() => form.DialogResult = answer));
                    }
                    else if (actions.TryGetValue(type, out queue) && queue.TryDequeue(out action))
                    {
                        seen.Add(form);
                        // The action runs on the form's thread; a failing assertion is recorded in
                        // Messages instead of ending the UI thread, and the test usually then
                        // times out in its Wait.
                        form.BeginInvoke(new Action(() => {
                            try
                            {
                                action(form);
                            }
                            catch (Exception ex)
                            {
                                lock (Messages) Messages.Add(type + ": " + ex);
                            }
                        }));
                    }
                }
                // Forgetting hidden forms lets a form instance that is hidden and shown again be
                // handled again.
                seen.RemoveWhere(f => !f.Visible);
                Thread.Sleep(100);
            }
        }

        public bool SawMessage(string text)
        {
            lock (Messages) return Messages.Any(m => m.Contains(text));
        }

        public void Dispose()
        {
            running = false;
            try
            {
                // BeginInvoke throws if the window's handle is gone; that case is ignored, since
                // there is nothing left to close.
                if (ui.IsAlive) Program.mainForm.BeginInvoke(new Action(() => Application.Exit()));
            }
            catch (Exception)
            {
            }
            // Returns after 20 seconds even if the client has not ended.
            ui.Join(20000);
        }
    }
}
