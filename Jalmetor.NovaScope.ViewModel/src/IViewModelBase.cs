/*
 * Members shared by page and dialog view models: an activation flag, a page name, dialog arguments
 * and a function-key handler.
 */
namespace Jalmetor.NovaScope.ViewModel
{
    public interface IViewModelBase
    {
        public bool IsActive { get; set; }
        public string PageName { get; }
        public object DialogArguments { get; set; }

        public void FunctionKeyPressed(object sender, FunctionKeyEventArgs functionKeyEventArgs);
    }
}
