/*
 * Login dialog that collects a user type and a password and checks them through the LoginManager
 * taken from the ViewModelManager. Radio buttons set LoginUserType. The OK click copies the
 * password box text, raises IsTryingToLogin and starts a task that calls TryLogin. On success the
 * task closes the dialog through the IViewManager with a true result. On failure it shows an
 * information window with a message looked up by user type. The dialog implements
 * INotifyPropertyChanged itself, so its XAML can bind to LoginUserType and IsTryingToLogin.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.View.Properties;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class LoginDialog : INotifyPropertyChanged
{
    private readonly LoginManager loginManager;

    private readonly IViewManager viewManager;

    /// <summary>
    /// Starts as User, so a login without any radio button change uses that type.
    /// </summary>
    private ELoginUserType loginUserType = ELoginUserType.User;

    private bool isTryingToLogin;

    public LoginDialog(ViewModelManager viewModelManager, IViewManager viewManager)
    {
        this.viewManager = viewManager;
        loginManager = viewModelManager.LoginManager;

        InitializeComponent();
    }

    public ELoginUserType LoginUserType
    {
        get => loginUserType;
        set
        {
            // Returning on an equal value keeps PropertyChanged from firing when a radio button is
            // re-checked.
            if (value == loginUserType)
            {
                return;
            }

            loginUserType = value;
            OnPropertyChanged(nameof(LoginUserType));
        }
    }

    /// <summary>
    /// Filled only when OK is clicked, from PasswordTextBox, so it holds the last submitted
    /// password rather than tracking typing.
    /// </summary>
    public string Password { get; set; } = string.Empty;

    public string Title => "Please login";

    public bool IsTryingToLogin
    {
        get => isTryingToLogin;
        private set
        {
            if (value == isTryingToLogin)
            {
                return;
            }

            isTryingToLogin = value;
            OnPropertyChanged(nameof(IsTryingToLogin));
        }
    }

    /// <summary>
    /// The check runs in a started Task, so the click handler returns before TryLogin completes;
    /// IsTryingToLogin stays true until the callback clears it.
    /// </summary>
    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        Password = PasswordTextBox.Password;
        IsTryingToLogin = true;
        var credentialTask = new Task(TryLoginCallback);
        credentialTask.Start();
    }

    /// <summary>
    /// Clears IsTryingToLogin before acting on the result, so the busy state ends whether the
    /// dialog closes or the failure window appears.
    /// </summary>
    private void TryLoginCallback()
    {
        var success = loginManager.TryLogin(LoginUserType, Password);
        IsTryingToLogin = false;
        if (success)
        {
            viewManager.CloseDialog(true);
        }
        else
        {
            // The resource key is built from the enum name, e.g. ELoginUserType.User gives
            // "Login.FailedLoginUser".
            viewManager.ShowInformationWindow("Failed login", LanguageStore.Instance.GetString($"Login.FailedLogin{loginUserType}"));
        }
    }

    private void UserRadioButton_OnChecked(object sender, RoutedEventArgs e)
    {
        // Only a RadioButton whose DataContext is an ELoginUserType changes the type; other
        // senders are ignored.
        if (sender is RadioButton { DataContext: ELoginUserType type })
        {
            LoginUserType = type;
        }
    }

    /// <summary>
    /// Initialised with an empty handler, so the event starts out non-null even with no
    /// subscribers.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void ForgotPasswordButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Opens the recovery window for the currently selected user type.
        viewManager.ShowLoginForgotWindow(loginUserType);
    }
}
