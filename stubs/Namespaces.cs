// Stand-in for the Windows Phone SDK: the namespaces that the app's pages import and take nothing
// from, declared empty so that their using directives stay as they are.
namespace System.Windows.Automation { }
namespace System.Windows.Automation.Peers { }
namespace System.Windows.Automation.Provider { }
namespace System.Windows.Controls.Primitives { }
namespace System.Windows.Documents { }
namespace System.Windows.Ink { }
namespace System.Windows.Interop { }
namespace System.Windows.Media.Animation { }
namespace System.Windows.Media.Effects { }
namespace System.Windows.Resources { }
