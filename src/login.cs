using UnityEngine;

/// <summary>
/// The login screen. loginowner is the account whose data the other screens fetch.
/// </summary>
public class login : MonoBehaviour
{
	public static string loginowner = "";
}
