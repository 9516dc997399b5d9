// Stand-in for the phone's XAML parser: builds the tree that a component's XAML declares, with
// x:Name for FindName, event attributes joined to the component's methods, the attributes whose
// property the stand-in has, one-way {Binding Path} from the inherited DataContext, and property
// elements. Looks and layout ({StaticResource}, attached properties, row definitions) are ignored.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes" };

        public static void Load(object component, Stream stream)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            Fill(component, XDocument.Load(stream).Root, component, names);
            if (component is FrameworkElement)
            {
                ((FrameworkElement)component).Names = names;
            }
        }

        // Builds one element; a DataTemplate keeps its XAML to build it per item.
        public static object Build(XElement element, object component, Dictionary<string, object> names)
        {
            Type type = TypeOf(element.Name);
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate { Content = element.Elements().First(), Component = component };
            }
            object built = Activator.CreateInstance(type);
            Fill(built, element, component, names);
            return built;
        }

        private static void Fill(object target, XElement element, object component, Dictionary<string, object> names)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration || name.Contains('.'))
                {
                    continue;
                }
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (name == "Name")
                    {
                        names[attribute.Value] = target;
                    }
                    continue;
                }
                EventInfo eventInfo = target.GetType().GetEvent(name);
                if (eventInfo != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null)
                    {
                        throw new InvalidOperationException(string.Format("{0} has no method {1} for the {2} event", component.GetType(), attribute.Value, name));
                    }
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name);
                // An attribute that names no property with a public setter is skipped in this
                // stub; the phone's XAML parser fails with a XamlParseException instead.
                if (property == null || property.SetMethod == null || !property.SetMethod.IsPublic)
                {
                    continue;
                }
                // Only {Binding X} with a bare dotted path binds in this stub. A Path= form is
                // taken as the path itself and never reads. Text with a comma fails the pattern
                // and, because it starts with a brace, is skipped. Silverlight accepts all of
                // these forms.
                Match binding = Regex.Match(attribute.Value, @"^\{Binding (\S+)\}$");
                if (binding.Success)
                {
                    ((FrameworkElement)target).Bindings.Add(new Binding((FrameworkElement)target, property, binding.Groups[1].Value));
                }
                else if (!attribute.Value.StartsWith("{"))
                {
                    // Convert gives null for any type other than the property's own, an enum, Uri
                    // or string, so a bool or number attribute is dropped here, whereas the
                    // phone's parser converts it.
                    object value = Convert(attribute.Value, property.PropertyType);
                    if (value != null)
                    {
                        property.SetValue(target, value);
                    }
                }
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    object built = Build(child, component, names);
                    if (target is Microsoft.Phone.Shell.ApplicationBar)
                    {
                        ((Microsoft.Phone.Shell.ApplicationBar)target).Buttons.Add(built);
                    }
                    else
                    {
                        ((FrameworkElement)built).Parent = (FrameworkElement)target;
                        ((FrameworkElement)target).Children.Add((FrameworkElement)built);
                    }
                    continue;
                }
                SetPropertyElement(target, child, dot, component, names);
            }
        }

        // <Owner.Property>: the target's own property, a collection it holds, or an attached
        // property that the owner sets with SetProperty; any other is looks or layout.
        private static void SetPropertyElement(object target, XElement child, int dot, object component, Dictionary<string, object> names)
        {
            string name = child.Name.LocalName.Substring(dot + 1);
            PropertyInfo property = target.GetType().GetProperty(name);
            Type owner = TypeOf(child.Name.Namespace + child.Name.LocalName.Substring(0, dot), false);
            MethodInfo setter = owner == null ? null : owner.GetMethod("Set" + name, BindingFlags.Static | BindingFlags.Public);
            if (property == null && setter == null)
            {
                return;
            }
            foreach (XElement valueElement in child.Elements())
            {
                object value = Build(valueElement, component, names);
                if (setter != null)
                {
                    setter.Invoke(null, new[] { target, value });
                }
                else if (property.SetMethod == null)
                {
                    ((IList)property.GetValue(target)).Add(value);
                }
                else
                {
                    property.SetValue(target, value);
                }
            }
        }

        private static Type TypeOf(XName name, bool required = true)
        {
            string xmlns = name.NamespaceName;
            IEnumerable<string> namespaces = xmlns.StartsWith("clr-namespace:") ? new[] { xmlns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            foreach (string clrNamespace in namespaces)
            {
                Type type = typeof(Xaml).Assembly.GetType(clrNamespace + "." + name.LocalName);
                if (type != null)
                {
                    return type;
                }
            }
            if (required)
            {
                throw new InvalidOperationException("No type for XAML element " + name);
            }
            return null;
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            string text = value.ToString();
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            return type == typeof(string) ? text : null;
        }
    }

    // One-way {Binding Path}: read from the element's DataContext, again when it is set and when an
    // object on the path raises PropertyChanged for its step. A failing read is swallowed, as
    // Silverlight does.
    internal class Binding
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly string[] path;
        private readonly List<INotifyPropertyChanged> sources = new List<INotifyPropertyChanged>();

        public Binding(FrameworkElement target, PropertyInfo property, string path)
        {
            this.target = target;
            this.property = property;
            this.path = path.Split('.');
        }

        public void Refresh()
        {
            foreach (INotifyPropertyChanged source in sources)
            {
                source.PropertyChanged -= SourceChanged;
            }
            sources.Clear();
            object value = target.DataContext;
            try
            {
                foreach (string step in path)
                {
                    if (value == null)
                    {
                        return;
                    }
                    if (value is INotifyPropertyChanged)
                    {
                        ((INotifyPropertyChanged)value).PropertyChanged += SourceChanged;
                        sources.Add((INotifyPropertyChanged)value);
                    }
                    value = value.GetType().GetProperty(step).GetValue(value);
                }
                property.SetValue(target, Xaml.Convert(value, property.PropertyType));
            }
            catch (Exception)
            {
            }
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // A PropertyChanged with a null or empty name, which Silverlight treats as a change to
            // every property, does not refresh the binding in this stub.
            if (path.Contains(e.PropertyName))
            {
                Refresh();
            }
        }
    }
}
