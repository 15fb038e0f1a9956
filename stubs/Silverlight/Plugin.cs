// Stand-in for the Silverlight plug-in in a browser page, with the example host that runs it from
// a console. The plug-in creates the application, renders about 25 frames a second, runs what the
// dispatcher queued, and passes on the page script's calls and the user's clicks and slider moves.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SilverlightPlugin
{
    public class Plugin
    {
        public Plugin(Type applicationType)
        {
            Action queued;
            while (Deployment.Current.Dispatcher.Queue.TryDequeue(out queued)) { }
            CompositionTarget.Reset();
            HtmlPage.ScriptableObjects.Clear();
            Running = true;
            Application = (Application)Activator.CreateInstance(applicationType);
            Run(Application.OnStartup);
        }

        public Application Application { get; private set; }

        public bool Running { get; private set; }

        /// <summary>
        /// One frame: CompositionTarget.Rendering, then what the dispatcher has queued.
        /// </summary>
        public void Frame()
        {
            Run(CompositionTarget.Render);
            Action queued;
            while (Running && Deployment.Current.Dispatcher.Queue.TryDequeue(out queued)) Run(queued);
        }

        /// <summary>
        /// A page script's call "OBJECT.METHOD ARGS" of a [ScriptableMember] method, the arguments
        /// split by spaces, the last taking the rest. An exception goes back to the caller.
        /// </summary>
        public object Call(string script)
        {
            string[] words = script.Split(new[] { ' ' }, 2), names = words[0].Split('.');
            object target = HtmlPage.ScriptableObjects[names[0]];
            MethodInfo method = target.GetType().GetMethods().Single(m => m.Name == names[1] && m.IsDefined(typeof(ScriptableMemberAttribute)));
            ParameterInfo[] parameters = method.GetParameters();
            string[] args = words.Length > 1 ? words[1].Split(new[] { ' ' }, parameters.Length) : new string[0];
            try
            {
                return method.Invoke(target, parameters.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public void Click(string name)
        {
            Run(((ButtonBase)Find(name)).OnClick);
        }

        public void Slide(string name, double value)
        {
            Slider slider = (Slider)Find(name);
            Run(() => slider.Value = value);
        }

        public void Stop()
        {
            Running = false;
            Application.OnExit();
        }

        /// <summary>
        /// What the screen shows: each named element's state, and the media's.
        /// </summary>
        public string Show()
        {
            StringBuilder screen = new StringBuilder("full screen: " + Application.Host.Content.IsFullScreen + "\n");
            foreach (var named in ((FrameworkElement)Application.RootVisual).Names)
            {
                screen.Append(named.Key + ":");
                if (named.Value is TextBlock text) screen.Append(" text=" + text.Text);
                if (named.Value is ContentControl content) screen.Append(" content=" + content.Content);
                if (named.Value is Slider slider) screen.Append(" value=" + slider.Value);
                if (named.Value is Control control) screen.Append(" enabled=" + control.IsEnabled);
                if (named.Value is ToggleButton toggle) screen.Append(" checked=" + toggle.IsChecked);
                if (named.Value is UIElement element) screen.Append(" visibility=" + element.Visibility);
                if (named.Value is MediaElement media)
                    screen.AppendFormat(" state={0} position={1} duration={2} volume={3}", media.CurrentState, media.Position, media.NaturalDuration, media.Volume);
                screen.AppendLine();
            }
            return screen.ToString();
        }

        private object Find(string name)
        {
            return ((FrameworkElement)Application.RootVisual).FindName(name);
        }

        /// <summary>
        /// Runs a handler: what it throws goes to Application.UnhandledException, and ends the
        /// application unless that handles it.
        /// </summary>
        private void Run(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e);
                Application.OnUnhandledException(args);
                if (!args.Handled) Stop();
            }
        }

        private void Command(string line)
        {
            string[] words = line.Split(' ');
            try
            {
                if (words[0] == "click") Click(words[1]);
                else if (words[0] == "slide") Slide(words[1], double.Parse(words[2], CultureInfo.InvariantCulture));
                else if (words[0] == "show") Console.Write(Show());
                else if (words[0].Contains(".")) Call(line);
                else Console.Error.WriteLine("commands: OBJECT.METHOD ARGS | click NAME | slide NAME VALUE | show");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
            }
        }

        /// <summary>
        /// The example host: starts the application in the assembly that the argument names, and
        /// takes the page's and the user's part from the commands typed on standard input.
        /// </summary>
        public static void Main(string[] args)
        {
            Assembly assembly = Assembly.LoadFrom(args[0]);
            Plugin plugin = new Plugin(assembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null; )
                {
                    string command = line.Trim();
                    Deployment.Current.Dispatcher.BeginInvoke(() => plugin.Command(command));
                }
                Deployment.Current.Dispatcher.BeginInvoke(plugin.Stop);
            }) { IsBackground = true }.Start();
            while (plugin.Running)
            {
                plugin.Frame();
                Thread.Sleep(40);
            }
        }
    }
}
