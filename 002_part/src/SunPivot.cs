/*
 * Rotates this pivot about z to carry the sun, moving it each round frame at a base rate plus
 * boosts and eased jumps queued by AddRotation. As GameState's rotation percentage rises it grows
 * the sun, and it stretches the sun's LineRenderer with the smoothed angular speed. Each frame it
 * also follows the player and raycasts from the main camera to the sun; when blocked, it halves
 * ambient and sun light and sets the player's light level. Sky, fog, horizon and glow colours are
 * blended from mSkyColors keyed by the z angle. Init must run before Update, since it caches the
 * defaults and the start scale.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// mTime is compared with the pivot's z angle in degrees, so entries need ascending mTime for the
/// blend search to work.
/// </summary>
[System.Serializable]
public class SkyColorMoment
{
	public float mTime;
	public Color mColor;
	public Color mSunburstColor;
}

public class SunPivot : MonoBehaviour
{
	public float rotRate = 5.0f;
	
	public GameObject mSun;
	public Light mSunLight;
	
	public float mBeginRotation = 60.0f;
	
	public float mLineRendererStretchScale = 1.0f;

	private Player mPlayer;
	public float mLightLevel = 1.0f;

// Sky Colors
	public MeshRenderer mHorizonObj;
	public MeshRenderer mSunsetSheetObj;

	/// <summary>
	/// Set only while DoExtraRot runs; while it is non-zero, being in shadow adds no spool speed.
	/// </summary>
	float extraRotRate;

	public float SunsetScaleFactor = 2.0f;

	public SkyColorMoment[] mSkyColors;
	
	Color ambientLightColorDefault;
	float sunLightDefaultIntensity;
	bool inShadow;
	
	/// <summary>
	/// AddRotation sets these; Update eases the angle from lerpStartAngles to targetAngles over
	/// lerpTimeTotal seconds.
	/// </summary>
	float lerpTimeLeft;
	float lerpTimeTotal;
	float lerpStartAngles;
	float targetAngles;
	
	float startScale;

	public AudioClip sunDropAudio;
	public AudioClip sunRiseAudio;
	
	LineRenderer mBlurTrailRenderer;
	float rotRateSmoothed;
	
	
	public void Init()
	{
	// Create a new skybox clone to avoid overriding material values on the original
		RenderSettings.skybox = (Material)Object.Instantiate( RenderSettings.skybox );
		ambientLightColorDefault = RenderSettings.ambientLight;
		
		mSunLight = GameObject.FindGameObjectWithTag( "sunlight" ).GetComponent<Light>();
		sunLightDefaultIntensity = mSunLight.intensity;
		
		GameObject ob = GameObject.Find( "Horizon" );
		if( ob )
		{
			mHorizonObj = ob.GetComponent<MeshRenderer>();
		}
		
		ob = GameObject.Find( "SunsetGlow" );
		if( ob )
		{
			mSunsetSheetObj = ob.GetComponent<MeshRenderer>();
		}

		mBlurTrailRenderer = mSun.GetComponent<LineRenderer> ();

		startScale = mSun.transform.localScale.x;

	}

	public void SetPlayer( Player p )
	{
		mPlayer = p;
	}
	
	public bool InRound()
	{
		return ( GameState.Instance().mCurrentState == CurrentGameState.GS_Playing );			
	}

	public bool SunIsSet()
	{
		return ( transform.eulerAngles.z >= GameState.Instance().mMaxSunAngle );
	}
	
	// Update is called once per frame
	void Update()
	{
		if(Time.timeScale <= 0f)
			return;
		
		float extraRot = 0f;
		float rotRateSpool = 0f;
		
		if( mPlayer )
		{
			transform.position = mPlayer.transform.position;

			// Only colliders on layer 14 count as blocking the sun.
			int layerMask = ( 1 << 14 );
			
			RaycastHit hitInfo;
			Vector3 sunRaycast  = ( mSun.transform.position - Camera.main.transform.position );
			float sunRaycastDist = sunRaycast.magnitude;
			if( Physics.Raycast( Camera.main.transform.position, sunRaycast.normalized, out hitInfo, sunRaycastDist, layerMask ) )
			{
				RenderSettings.ambientLight = ambientLightColorDefault * 0.5f;
				mSunLight.intensity = sunLightDefaultIntensity * 0.5f;
				
				inShadow = true;
				
				if( SunIsSet() )
					mLightLevel = 0.0f;
				else
					mLightLevel = 0.5f;
				
				mPlayer.CurrentLightLevel = mLightLevel;
				
				// In shadow the sun gains 1 degree per second on top of rotRate.
				if( extraRotRate == 0.0f )
				{
					rotRateSpool = 1.0f;
				}
				
				HintManager.TryHint(HintType.AvoidClouds);
			}
			else
			{
				RenderSettings.ambientLight = ambientLightColorDefault;
				mSunLight.intensity = sunLightDefaultIntensity;
				
				inShadow = false;
				
				if( SunIsSet() )
					mLightLevel = 0.0f;
				else
					mLightLevel = 1.0f;
				
				mPlayer.CurrentLightLevel = mLightLevel;
				
				rotRateSpool = 0.0f;
			}
		}
		
		UpdateSunColor();
		
		if( InRound() )
		{
			float startRotation = transform.rotation.eulerAngles.z;
			
			// amt is the elapsed fraction, and its square root front-loads the motion: with 4 s
			// total and 3 s left, amt 0.25 becomes 0.5, so the jump is already halfway.
			if( lerpTimeLeft > 0 )
			{
				lerpTimeLeft = Mathf.Max( lerpTimeLeft - Time.deltaTime, 0 );
				float amt = ( lerpTimeTotal - lerpTimeLeft ) / ( lerpTimeTotal );
				
				amt = Mathf.Sqrt(amt);
				
				float angles = Mathf.Lerp( lerpStartAngles, targetAngles, amt );
				
				transform.rotation = Quaternion.Euler( 0f, 180f, angles );
			}
			else
			{
				// With no jump running, the target tracks the real angle so the next AddRotation
				// adds to where the sun actually is.
				targetAngles = transform.eulerAngles.z;
			}
			
			// Example: rotRate 5 with the shadow spool of 1 gives 6 degrees per second; extraRot
			// stays 0 here.
			float curRotRate = rotRate + extraRot + rotRateSpool + extraRotRate;
			
			transform.Rotate( 0.0f, 0.0f, curRotRate * Time.deltaTime );

			float rotPct = Mathf.Clamp( GameState.Instance().GetRotationPct(), 0f, 1f );
			// Squaring slows early growth: a percentage of 0.5 becomes 0.25, so with
			// SunsetScaleFactor 2 the sun is 1.25 times its start size.
			rotPct *= rotPct;

			float newScale = Mathf.Lerp( startScale, startScale * SunsetScaleFactor, rotPct );

			float distChange = ( newScale / startScale );
			
			mSun.transform.localScale = Vector3.one * startScale * distChange;

			if( Time.deltaTime > 0 )
			{
				// Start minus end makes forward rotation negative; a frame that crosses the 0/360
				// wrap gives a difference near ±360.
				float rotDiff = ( startRotation - transform.rotation.eulerAngles.z );
				
				float rotRateInstant = rotDiff / ( Time.deltaTime );

				float smoothRate = 5f * Time.deltaTime;

				// Exponential smoothing weighted 5 × deltaTime, about 0.083 of the new reading per
				// frame at 60 fps.
				rotRateSmoothed = rotRateInstant * smoothRate + rotRateSmoothed * ( 1 - smoothRate );

				if( (bool)mBlurTrailRenderer )
				{
					// The trail runs out to x, and its other end sits one unit on the opposite
					// side.
					float x = -1f * rotRateSmoothed * mLineRendererStretchScale;
					float invX = -1f * Mathf.Sign( x );
					mBlurTrailRenderer.SetPosition( 0, new Vector3( invX, 0, 0 ) );
					mBlurTrailRenderer.SetPosition( 1, new Vector3( x, 0, 0 ) );

					// A smoothed rate of 2 degrees per second or more gives full width. At 0.5 the
					// fraction is 0.25, and its root 0.5 gives 650 × distChange, which clamps up
					// to 800 when distChange is 1.
					float rotPctSmoothed = Mathf.Min( 1f, Mathf.Abs( rotRateSmoothed / 2f ) );

					rotPctSmoothed = Mathf.Sqrt( rotPctSmoothed );

					float width = Mathf.Clamp( 1300 * rotPctSmoothed * distChange, 800, 1300 );

					mBlurTrailRenderer.SetWidth( width, width );
				}
			}

			mPlayer.MusicGenerator().NotifySunAngle( transform.rotation.eulerAngles.z );
		}
		
		// temp code to make it easier to see movement in simulation
		if( Debug.isDebugBuild )
		{
			if( Input.GetKeyDown( KeyCode.KeypadPlus ) || Input.GetKeyDown( KeyCode.Equals ) )
			{
				AddRotation( 2.0f, 5 );
			}
			
			if( Input.GetKeyDown( KeyCode.KeypadMinus ) || Input.GetKeyDown( KeyCode.Minus ) )
			{
				AddRotation( -2.0f, 5 );
			}
		}
	}
	
	public bool InShadow()
	{
		return inShadow;
	}
	
	/// <summary>
	/// Picks indexA as the last entry whose mTime is at or below the angle, and indexB as the next.
	/// Past the last entry both point at it, and before the first, lerpAmt is negative and
	/// Color.Lerp clamps it to 0.
	/// </summary>
	void UpdateSunColor()
	{
		// If any are missing, just don't do anything
		if( mSkyColors.Length == 0 )
			return;

		int indexA = 0;
		int indexB = 0;
		float curAngle = transform.rotation.eulerAngles.z;
		for( int i = 0; i < mSkyColors.Length - 1; i++ )
		{
			indexB = indexA + 1;
			float t = mSkyColors[ i + 1 ].mTime;
			if( t > curAngle )
				break;
			
			indexA = i + 1;
		}
		float tA = mSkyColors[ indexA ].mTime;
		float tB = mSkyColors[ indexB ].mTime;
		float lerpAmt = ( curAngle - tA ) / ( tB - tA );
		Color c = Color.Lerp( mSkyColors[ indexA ].mColor, mSkyColors[ indexB ].mColor, lerpAmt );
		
		RenderSettings.skybox.SetColor( "_Tint", c );
		RenderSettings.fogColor = c;
		
		if( mHorizonObj )
		{
			Color colorAdj = new Color( 0.99f, 0.99f, 0.99f, 1.0f );
			mHorizonObj.material.SetColor( "_Color", c * colorAdj );
		}

		Color sunburstC = Color.Lerp( mSkyColors[ indexA ].mSunburstColor, mSkyColors[ indexB ].mSunburstColor, lerpAmt );
		// Zero alpha in the blended sunburst hides the glow sheet rather than tinting it
		// invisible.
		if( sunburstC.a == 0.0f )
		{
			mSunsetSheetObj.enabled = false;
		}
		else
		{
			mSunsetSheetObj.enabled = true;
			mSunsetSheetObj.material.SetColor( "_TintColor", sunburstC );
		}
	}
	
	public void ResetRound()
	{
		ResetTime();
	}

	public void BeginRound()
	{
		// Moves the sun 15 degrees toward sunset over 4 seconds, playing the drop sound if one is
		// set.
		AddRotation( 15f, 4f );
	}
	
	public void EndRound()
	{
	}
	
	public void ResetTime()
	{
		// The y of 180 matches the Euler angles used while easing, so resets and jumps share one
		// orientation.
		transform.eulerAngles = new Vector3( 0f, 180f, mBeginRotation);
		targetAngles = mBeginRotation;
		lerpTimeLeft = 0.0f;
	}
	
	public void FinishedStage( int stageNum )
	{
	}
	
	public void HitPainPowerup()
	{
		AddRotation( 2.0f, 3.0f );
	}

	public void GotSpeedBoost()
	{
		AddRotation( -2.75f, 3.0f );
	}
	
	public void GlancedBuilding()
	{
		AddRotation( 1.5f, 3.0f );
	}

	/// <summary>
	/// The delta is added to targetAngles rather than to the current angle, so calls made during a
	/// running jump stack up. Positive deltas play the drop clip and negative ones the rise clip;
	/// mPlayer must be set whenever a clip is present.
	/// </summary>
	public void AddRotation( float deltaDegrees, float time )
	{
		lerpStartAngles = transform.rotation.eulerAngles.z;
		targetAngles += deltaDegrees;
		lerpTimeLeft = time;
		lerpTimeTotal = time;
		
		if( deltaDegrees > 0 && (bool)sunDropAudio )
		{
			mPlayer.MusicGenerator().PlayOneShotFX( sunDropAudio, Camera.main.audio, 1 );
		}
		if( deltaDegrees < 0 && (bool)sunRiseAudio )
		{
			mPlayer.MusicGenerator().PlayOneShotFX( sunRiseAudio, Camera.main.audio, 1 );
		}
	}
	
	/// <summary>
	/// A coroutine, so it only runs when started through StartCoroutine; the boost ends after
	/// duration seconds.
	/// </summary>
	IEnumerator DoExtraRot( float rate, float duration )
	{
		extraRotRate = rate;
		yield return new WaitForSeconds( duration );
		extraRotRate = 0f;
	}
}
