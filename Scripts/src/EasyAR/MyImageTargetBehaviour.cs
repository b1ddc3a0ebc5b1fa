/*
 * Makes an EasyAR image target show its GameObject only while the target is tracked, and switches
 * the tips on the "SceneScript" object's SceneAR off and on to match. When the target is lost and
 * SceneAR.isPin is set, the object stays visible and becomes SceneAR.pinTarget, with the gesture
 * components on its "Objects" child enabled. Otherwise it is hidden and those components are
 * disabled.
 */
using UnityEngine;
namespace EasyAR
{
	public class MyImageTargetBehaviour:ImageTargetBehaviour
	{
		protected override void Awake ()
		{
			base.Awake ();
			// The handlers are subscribed in Awake, so they are in place before any tracking
			// events arrive.
			TargetFound += OnTargetFound;
			TargetLost += OnTargetLost;
			TargetLoad += OnTargetLoad;
			TargetUnload += OnTargetUnload;
		}

		protected override void Start ()
		{
			base.Start ();
			// The target starts hidden with the tips shown until it is first found.
			HideObjects (transform);
		}
		private void HideObjects (Transform trans)
		{
			// This throws if no GameObject named "SceneScript" with a SceneAR component exists.
			GameObject.Find ("SceneScript").GetComponent<SceneAR> ().ShowTips (true);
			this.gameObject.SetActive (false);
		}

		void ShowObjects (Transform trans)
		{
			GameObject.Find ("SceneScript").GetComponent<SceneAR> ().ShowTips (false);
			this.gameObject.SetActive (true);
		}
		private void OnTargetFound (ImageTargetBaseBehaviour behaviour)
		{
			
			ShowObjects (transform);
		}

		private void OnTargetLost (ImageTargetBaseBehaviour behaviour)
		{
			// Outside pin mode, losing the target hides the object and stops its gestures.
			if (!SceneAR.isPin) {
				HideObjects (transform);
				//close pinch control
				this.gameObject.transform.Find ("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickPinch> ().enabled = false;
				this.gameObject.transform.Find ("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickTwist> ().enabled = false;
				this.gameObject.transform.Find ("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickDrag> ().enabled = false;
				this.gameObject.transform.Find ("Objects").GetComponent<TwoDragMe> ().enabled = false;
			} else {
				//target for pin
				SceneAR.pinTarget = this.gameObject;
				this.gameObject.transform.Find ("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickPinch> ().enabled = true;
				this.gameObject.transform.Find ("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickTwist> ().enabled = true;
				this.gameObject.transform.Find ("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickDrag> ().enabled = true;
				this.gameObject.transform.Find ("Objects").GetComponent<TwoDragMe> ().enabled = true;
			}
		}

		private void OnTargetLoad (ImageTargetBaseBehaviour behaviour, ImageTrackerBaseBehaviour tracker, bool status)
		{

		}

		private void OnTargetUnload (ImageTargetBaseBehaviour behaviour, ImageTrackerBaseBehaviour tracker, bool status)
		{

		}
	}

}
