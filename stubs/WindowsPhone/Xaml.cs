// Stand-in for the Windows Phone SDK: the XAML reader behind Application.LoadComponent. It builds
// the embedded XAML of a page or the app onto it, names elements for FindName and hooks events.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        internal const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows.Media", "System.Windows" };

        /// <summary>
        /// The root element of the XAML embedded in the assembly under that name, or null.
        /// </summary>
        internal static XElement Read(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return stream == null ? null : XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// Builds "/Assembly;component/X.xaml" onto the component.
        /// </summary>
        internal static void Load(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            XElement root = Read(assembly, parts[1]);
            if (root == null)
            {
                throw new IOException("No XAML " + resourceLocator);
            }
            Build(root, component, component, assembly);
        }

        private static void Build(XElement element, object target, object component, Assembly assembly)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                SetAttribute(target, attribute, component);
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (!name.Contains('.'))
                {
                    AddChild(target, Create(child, component, assembly));
                    continue;
                }
                // A property element: left out, with all it holds, where the type lacks the property.
                PropertyInfo property = target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                if (property == null)
                {
                    continue;
                }
                foreach (XElement item in child.Elements())
                {
                    object value = Create(item, component, assembly);
                    if (property.CanWrite)
                    {
                        property.SetValue(target, value);
                    }
                    else
                    {
                        ((IList)property.GetValue(target)).Add(value);
                    }
                }
            }
        }

        private static object Create(XElement element, object component, Assembly assembly)
        {
            string ns = element.Name.NamespaceName;
            string[] namespaces = ns == Presentation ? PresentationNamespaces : new[] { ns.Substring(ns.IndexOf(':') + 1).Split(';')[0] };
            Type type = namespaces.Select(n => n + "." + element.Name.LocalName)
                .Select(n => typeof(XamlLoader).Assembly.GetType(n) ?? assembly.GetType(n))
                .FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new InvalidOperationException("Unknown XAML element " + element.Name);
            }
            object value = Activator.CreateInstance(type);
            Build(element, value, component, assembly);
            return value;
        }

        /// <summary>
        /// A child under any other parent, a Border's among them, is dropped here, where real XAML
        /// sets it through the parent's content property, as Border.Child.
        /// </summary>
        private static void AddChild(object parent, object child)
        {
            if (parent is Panel)
            {
                ((Panel)parent).Children.Add((UIElement)child);
            }
            else if (parent is ItemsControl)
            {
                ((ItemsControl)parent).Items.Add(child);
            }
            else if (parent is PhoneApplicationPage)
            {
                ((PhoneApplicationPage)parent).Content = (UIElement)child;
            }
            else if (parent is ApplicationBar)
            {
                ((ApplicationBar)parent).Buttons.Add(child);
            }
            else if (parent is Application)
            {
                ((Application)parent).ApplicationLifetimeObjects.Add(child);
            }
        }

        /// <summary>
        /// x:Name registers the element; an event hooks the component's method of that name; a
        /// plain value sets the property. Markup extensions, attached properties and properties
        /// that the type lacks are left out.
        /// </summary>
        private static void SetAttribute(object target, XAttribute attribute, object component)
        {
            string name = attribute.Name.LocalName;
            if (attribute.Name.NamespaceName == Xaml && name == "Name")
            {
                ((FrameworkElement)component).names[attribute.Value] = target;
                if (target is FrameworkElement)
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                }
                return;
            }
            if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName != "" || name.Contains('.') || attribute.Value.StartsWith("{"))
            {
                return;
            }
            EventInfo eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            // Real XAML rejects an attribute that names no property of the type with a
            // XamlParseException; here it is skipped.
            if (property == null || !property.CanWrite)
            {
                return;
            }
            // Properties of other types, such as brushes or image sources, stay unset here, where
            // the real XAML parser converts the text to them with type converters.
            Type type = property.PropertyType;
            if (type == typeof(string) || type == typeof(object))
            {
                property.SetValue(target, attribute.Value);
            }
            else if (type.IsEnum)
            {
                property.SetValue(target, Enum.Parse(type, attribute.Value));
            }
            else if (type.IsPrimitive)
            {
                property.SetValue(target, Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture));
            }
        }
    }
}
