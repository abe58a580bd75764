using UnityEngine;

/// <summary>
/// Marks the root object of a form (with its Animator and IFormManage script).
/// </summary>
public class Form : MonoBehaviour
{
}
