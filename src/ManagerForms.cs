using UnityEngine;

/// <summary>
/// Shows and hides forms through their Animator ("IsOpen"); a hidden form stays active.
/// </summary>
public class ManagerForms : MonoBehaviour
{
    public Form formCategory;
    public Form formMain;
    public Form formCanvas;

    public void ShowForm(Form form)
    {
        form.GetComponent<Animator>().SetBool("IsOpen", true);
        form.GetComponent<IFormManage>().OnFormShow();
    }

    public void HideForm(Form form)
    {
        form.GetComponent<IFormManage>().OnFormHide();
        form.GetComponent<Animator>().SetBool("IsOpen", false);
    }

    // Back button: one stage back, lesson -> lessons list -> categories.
    public void OnClick()
    {
        switch (Globals.CurrentStage)
        {
        case 2:
            HideForm(formCanvas);
            ShowForm(formMain);
            break;
        case 1:
            HideForm(formMain);
            ShowForm(formCategory);
            break;
        }
    }
}
