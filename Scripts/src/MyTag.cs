/*
 * Holds two free-form strings on a GameObject; both start empty.
 */
using UnityEngine;

public class MyTag : MonoBehaviour
{
	public string myTag=string.Empty;
	public string myTag2=string.Empty;
}
