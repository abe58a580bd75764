/// <summary>
/// Implemented by every form; ManagerForms calls it when the form is shown or hidden.
/// </summary>
public interface IFormManage
{
    void OnFormShow();
    void OnFormHide();
}
