// Stand-in for the Silverlight runtime's application model, page script bridge and events: only
// the members that the player calls. Pages are read from XAML by System.Xaml.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xaml;
using System.Xml;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Controls.Primitives")]

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public UIElement RootVisual { get; set; }

        public IDictionary Resources { get; set; } = new Hashtable();

        public SilverlightHost Host { get; } = new SilverlightHost();

        // Builds the component's tree from the page that its assembly embeds under the path after
        // ";component/".
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string page = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf(";component/") + 11);
            XamlSchemaContext context = new SchemaContext();
            INameScope names = component as INameScope;
            using (XmlReader xml = XmlReader.Create(component.GetType().Assembly.GetManifestResourceStream(page)))
            {
                XamlXmlReader reader = new XamlXmlReader(xml, context, new XamlXmlReaderSettings { LocalAssembly = component.GetType().Assembly });
                XamlServices.Transform(reader, new XamlObjectWriter(context, new XamlObjectWriterSettings { RootObjectInstance = component, ExternalNameScope = names, RegisterNamesOnExternalNamescope = names != null }));
            }
        }

        internal void OnStartup()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        internal void OnExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }

        // Controls that the XAML places in other Silverlight assemblies are all in this one.
        private class SchemaContext : XamlSchemaContext
        {
            protected override Assembly OnAssemblyResolve(string assemblyName)
            {
                return base.OnAssemblyResolve(assemblyName) ?? typeof(SchemaContext).Assembly;
            }
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exceptionObject)
        {
            ExceptionObject = exceptionObject;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    /// <summary>
    /// Carries no OldValue or NewValue here, unlike Silverlight's, so a handler learns the new
    /// value only from the sender.
    /// </summary>
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }

    public enum Visibility { Visible, Collapsed }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    /// <summary>
    /// Holds no time span while it is unknown, as before media opens: TimeSpan then throws.
    /// </summary>
    public struct Duration
    {
        private readonly TimeSpan? timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        public bool HasTimeSpan { get { return timeSpan.HasValue; } }

        public TimeSpan TimeSpan { get { return timeSpan.Value; } }

        public override string ToString()
        {
            // An unknown duration prints as empty text here; Silverlight's Duration prints
            // Automatic.
            return timeSpan.ToString();
        }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    /// <summary>
    /// Only the unit is kept: nothing is laid out.
    /// </summary>
    [TypeConverter(typeof(GridLengthConverter))]
    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
            GridUnitType = type;
        }

        public GridUnitType GridUnitType { get; private set; }
    }

    public class GridLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = (string)value;
            return new GridLength(1, text == "Auto" ? GridUnitType.Auto : text.EndsWith("*") ? GridUnitType.Star : GridUnitType.Pixel);
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();

        /// <summary>
        /// Returns nothing, and the action runs only when the host's Frame empties Queue;
        /// Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            Queue.Enqueue(action);
        }
    }
}

namespace System.Windows.Media
{
    public static class CompositionTarget
    {
        public static event EventHandler Rendering;

        internal static void Render()
        {
            // Handlers get plain EventArgs here; Silverlight passes RenderingEventArgs carrying
            // the rendering time.
            Rendering?.Invoke(null, EventArgs.Empty);
        }

        internal static void Reset()
        {
            Rendering = null;
        }
    }
}

// The player imports these two namespaces and uses nothing from them; a namespace needs a type.
namespace System.Windows.Media.Animation
{
    internal class Storyboard
    {
    }
}

namespace System.Windows.Ink
{
    internal class Stroke
    {
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    public class Content
    {
        private bool isFullScreen;

        public event EventHandler FullScreenChanged;

        public bool IsFullScreen
        {
            get { return isFullScreen; }
            set
            {
                // Any caller can switch to full screen here; Silverlight enters full screen only
                // from a user-initiated event such as a click.
                if (value == isFullScreen) return;
                isFullScreen = value;
                FullScreenChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        internal static readonly Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();

        public static HtmlWindow Window { get; } = new HtmlWindow();

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            ScriptableObjects[scriptKey] = instance;
        }
    }

    public class HtmlWindow
    {
        // The page would run the script; here it is written to standard error.
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }

    /// <summary>
    /// Marks methods only here; Silverlight's attribute also marks properties and events.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }
}
