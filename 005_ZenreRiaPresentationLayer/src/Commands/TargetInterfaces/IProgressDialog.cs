/*
 * Progress dialog contract: three display calls, each taking an active flag and an operation text,
 * plus a query for whether the dialog is visible.
 */
namespace ZenreRia.PresentationLayer.Commands.TargetInterfaces
{
	public interface IProgressDialog
	{
		   void ProgressDialogDefault(bool IsActive, string Operation);
           void ProgressDialogShow(bool IsActive, string Operation);
           void ProgressDialogDisconnect(bool IsActive, string Operation);
           bool IsVisiblePropertyProgressDialog();
	}
}
