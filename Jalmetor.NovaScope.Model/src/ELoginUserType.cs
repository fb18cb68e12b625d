/*
 * Login user levels, where None is the zero value and therefore the default.
 */
namespace Jalmetor.NovaScope.Model
{
  public enum ELoginUserType
  {
    None,
    User,
    Admin,
    Root
  }
}
