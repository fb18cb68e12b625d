/*
 * Code-behind for a password-change dialog that is also its own change-notification source. Each
 * password setter raises notifications for every derived flag that depends on it, so bound
 * indicators refresh together. The derived flags are tri-state: null means nothing has been
 * entered yet, and true or false gives the result of a check. OK passes the new password and the
 * user type fixed at construction to the login manager, logs, and closes with true. Cancel logs
 * and closes with false.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.View.Properties;
using Jalmetor.NovaScope.ViewModel;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class LoginChangePasswordDialog : INotifyPropertyChanged
{
    private readonly LoginManager loginManager;
    private readonly IViewManager viewManager;
    
    /// <summary>
    /// IsMatch searches the whole string with no anchors, so it only needs one place where a letter
    /// run meets a digit or a digit run meets a letter: "password1" matches, "password" does not.
    /// </summary>
    private readonly Regex passwordComplexityRegex = new ("([A-Za-z]+[0-9]|[0-9]+[A-Za-z])[A-Za-z0-9]*");
    /// <summary>
    /// Needs eight non-whitespace characters in a row: "abcdefgh" passes, but "abcd efgh" fails
    /// even though it is nine characters long.
    /// </summary>
    private readonly Regex passwordLengthRegex = new (@"\S{8,}");

    private string confirmNewPassword = String.Empty;
    private string newPassword = String.Empty;

    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    public LoginChangePasswordDialog(ViewModelManager viewModelManager, IViewManager viewManager, ELoginUserType userToChangePasswordFor)
    {
        this.loginManager = viewModelManager.LoginManager;

        this.viewManager = viewManager;

        this.UserType = userToChangePasswordFor;

        InitializeComponent();
    }

    public ELoginUserType UserType { get; private set; }
    public bool? IsPasswordLongEnough => string.IsNullOrWhiteSpace(NewPassword) 
        ? null
        : passwordLengthRegex.IsMatch(NewPassword);

    public bool? IsPasswordComplexEnough => string.IsNullOrWhiteSpace(NewPassword)
        ? null
        : passwordComplexityRegex.IsMatch(NewPassword);

    /// <summary>
    /// Both checks are null in exactly the same case, a blank NewPassword, so this is null until
    /// something is typed.
    /// </summary>
    public bool? IsNewPasswordOk => IsPasswordLongEnough != null && IsPasswordComplexEnough != null
        ? (IsPasswordLongEnough == true) && (IsPasswordComplexEnough == true)
        : null;

    /// <summary>
    /// Null while either field is blank; otherwise the two strings are compared exactly, so case
    /// and trailing spaces count.
    /// </summary>
    public bool? IsConfirmPasswordEqual => string.IsNullOrWhiteSpace(NewPassword) || string.IsNullOrWhiteSpace(ConfirmNewPassword)
        ? null
        : (string.IsNullOrWhiteSpace(NewPassword) == false) && ConfirmNewPassword.Equals(NewPassword);

    /// <summary>
    /// Null counts as false, so this stays false until both fields are filled and every check
    /// passes.
    /// </summary>
    public bool? IsPasswordOk => (IsNewPasswordOk ?? false) && (IsConfirmPasswordEqual ?? false);

    public string NewPassword
    {
        get => this.newPassword;

        set
        {
            if (value == this.newPassword)
            {
                return;
            }

            this.newPassword = value;
            // NewPassword feeds every derived flag, so all of them are re-announced; leaving one
            // out would let its bound indicator go stale.
            this.OnPropertyChanged();
            this.OnPropertyChanged(nameof(IsPasswordLongEnough));
            this.OnPropertyChanged(nameof(IsPasswordComplexEnough));
            this.OnPropertyChanged(nameof(IsConfirmPasswordEqual));
            this.OnPropertyChanged(nameof(IsNewPasswordOk));
            this.OnPropertyChanged(nameof(IsPasswordOk));
        }
    }

    public string ConfirmNewPassword
    {
        get => this.confirmNewPassword;

        set
        {
            if (value == this.confirmNewPassword)
            {
                return;
            }

            this.confirmNewPassword = value;
            // The confirmation field affects only the equality flag and the overall flag, so only
            // those are re-announced.
            this.OnPropertyChanged();
            this.OnPropertyChanged(nameof(IsConfirmPasswordEqual));
            this.OnPropertyChanged(nameof(IsPasswordOk));
        }
    }

    /// <summary>
    /// User and Admin yield language-store keys, None yields a literal text, and any other enum
    /// value throws.
    /// </summary>
    public string Title => this.UserType switch
    {
        ELoginUserType.User => "LoginChangePassword.TitleUser",
        ELoginUserType.Admin => "LoginChangePassword.TitleAdmin",
        ELoginUserType.None => "Unknown",
        _ => throw new ArgumentOutOfRangeException(nameof(UserType))
    };

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        loginManager.ChangePassword(UserType, NewPassword);

        Logger.Info("User changed login for {0}", UserType);

        viewManager.CloseDialog(true);
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        Logger.Info("User canceled changing login for {0}", UserType);

        viewManager.CloseDialog(false);
    }

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
