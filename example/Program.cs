using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using DalviTra;

/// <summary>
/// The host's part, and no more: loads the login module through MEF, shows its login page, and
/// on the main page opens its login dialog the way any other module does.
/// </summary>
class Program
{
    /// <summary>
    /// The name must match the export in DalviTraLogin.dll. ComposeParts throws if no export, or
    /// more than one, matches.
    /// </summary>
    [Import("IloginManager")]
    IloginManager loginManager { get; set; }

    [STAThread]
    static void Main() => new Program().Run();

    void Run()
    {
        var app = new Application();
        // Only files named DalviTraLogin.dll in the program's folder are searched.
        new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "DalviTraLogin.dll")).ComposeParts(this);

        var content = new Grid();
        // Set before any page is shown, since dialogs and GetLoginSize read it.
        ToolsGlobalParams.MainWindowContent = content;
        var window = new Window { Title = DalviTraTypeParams.Instance.Title, Width = 420, Height = 600, Content = content };
        window.MouseLeftButtonDown += (s, e) =>
        {
            if (PrepareGlobalParams.IsEnableWindowPressMove)
                window.DragMove();
        };

        var result = new TextBlock { Text = "已登录" };
        var openDialog = new Button { Content = "打开登录对话框" };
        openDialog.Click += (s, e) => MessengerHelper.Send(CommonEvents.Login,
            new MsgBase { callBack = new Action<object>(success => result.Text = "登录对话框结果: " + success) });
        var mainPage = new StackPanel { Margin = new Thickness(40), Children = { result, openDialog } };

        void ShowPage()
        {
            content.Children.Clear();
            // The login page is asked for on each switch.
            content.Children.Add(PageManager.Instance.CurrentPage == PageType.MAIN ? (UIElement)mainPage : loginManager.GetLoginPage());
        }
        // Subscribed before the first set, so that set shows the login page.
        PageManager.Instance.PropertyChanged += (s, e) => ShowPage();
        PageManager.Instance.CurrentPage = PageType.Login;
        app.Run(window);
    }
}
