/*
 * Event arguments carrying one EUpdateState, set by the constructor through a private setter.
 */
namespace Jalmetor.NovaScope.Hardware.ExpansionBoardUpdater
{
   public class UpdateStateEventArgs : System.EventArgs
   {
      public UpdateStateEventArgs(EUpdateState state)
      {
         State = state;
      }

      public EUpdateState State { get; private set; }
   }
}
