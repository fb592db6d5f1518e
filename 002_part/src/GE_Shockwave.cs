/*
 * Runs as a timed event that grows or shrinks a sphere around the source object's starting
 * position and fires an event group on the first frame the player is inside it. The center is read
 * once, so the wave stays where the source was even if the source later moves. An optional debug
 * sphere is instantiated, scaled each frame to the current radius times its prefab scale, and
 * destroyed when the loop ends. OnGUI edits the same fields that are saved as XML attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using UnityEngine;

[System.Serializable()]
public class GE_Shockwave : GameEventBase
{
	[XmlAttribute("startRadius")]
	public float startRadius;

	[XmlAttribute("endRadius")]
	public float endRadius;
	
	public GameObjectLink sourceObject = new GameObjectLink();

	[XmlAttribute("duration")]
	public float duration = 1.0f;

	[XmlAttribute("hitPlayerEventID")]
	public string hitPlayerEventID = String.Empty;

	[XmlAttribute("drawDebugSphere")]
	public bool drawDebugSphere;

	private static string debugSpherePrefabName = "UnitSphere";
	public override IEnumerator Execute() {
		// A zero duration would divide by zero in the progress calculation, so it is rejected
		// before any object is looked up.
		if(duration <= 0.0f) {
			Debug.LogError("GE_Shockwave passed non-positive duration. This is not allowed");
			yield break;
		}

		GameObject sourceObj = FindObjectFromLink(sourceObject);
		Player player = GameState.Instance().mPlayer;
		if(sourceObj) {
			Vector3 centerPosition = sourceObj.transform.position;
			GameObject debugSpherePrefab = null;
			GameObject debugSphere = null;
			Vector3 prefabScale = new Vector3(1,1,1);
			if(drawDebugSphere) {
				debugSpherePrefab = 
					GameState.Instance().mAssetLibrary.FindGameObject(debugSpherePrefabName);
				if(debugSpherePrefab) {
					debugSphere = (GameObject)GameObject.Instantiate(debugSpherePrefab, centerPosition, Quaternion.identity);
					prefabScale = debugSpherePrefab.transform.localScale;
				}
			}

			bool hitPlayer=false;
			
			float timeLeft = duration;
			
			// The loop also runs when timeLeft is exactly zero. Example: duration 2 with 0.5 s
			// frames gives pct 0, 0.25, 0.5, 0.75 and 1, so the last frame uses endRadius.
			while(timeLeft >= 0.0f) {
				float pct = Mathf.Clamp01((duration - timeLeft) / duration);
				
				float radius = Mathf.Lerp(startRadius, endRadius, pct);
				
				if(debugSphere) {
					debugSphere.transform.localScale = prefabScale * radius;
				}

				if(!hitPlayer) {
					Vector3 playerToCenter = player.transform.position - centerPosition;
					// Squared lengths are compared to avoid a square root. The test is strictly
					// inside, and hitPlayer latches, so the event group fires at most once per
					// execution.
					if(playerToCenter.sqrMagnitude < (radius * radius)) {
						hitPlayer = true;
						if(hitPlayerEventID != String.Empty) {
							GameEventStateManager.Instance().ExecuteEventGroup(hitPlayerEventID);
						}
					}
				}
			
				timeLeft -= Time.deltaTime;
				yield return null;
			}
			
			if(debugSphere) {
				GameObject.DestroyImmediate(debugSphere);
			}
		} else {
			Debug.LogError("GE_Shockwave couldn't find source object");
		}
	}
	
	public override void OnGUI () {
		base.OnGUI ();
		GUILayout.Box("Shockwave Parameters:", GUILayout.ExpandWidth(true));
		GameEventEditor.DoGUIGameObjectLink("Source Object", ref sourceObject);
		GameEventEditor.DoGUIFloat("Start Radius:", ref startRadius);
		GameEventEditor.DoGUIFloat("End Radius:", ref endRadius);
		GameEventEditor.DoGUIFloat("Duration:", ref duration);
		GameEventEditor.DoGUIString("Hit Player Event ID:", ref hitPlayerEventID);
		GameEventEditor.DoGUIBool("Draw Debug Sphere: ", ref drawDebugSphere);
	}
}
