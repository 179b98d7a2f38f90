using EKey_1.Views;

namespace EKey_1;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute("AddKeyPage", typeof(AddKeyPage));
        Routing.RegisterRoute("ControlPage", typeof(ControlPage));
        // No car page exists yet: a car opens the one control page there is.
        Routing.RegisterRoute("CarControlPage", typeof(ControlPage));
    }
}
