// Stands in for the Thinksquirrel CameraShake utility: shakes the listed cameras with a decaying oscillation.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ThinksquirrelSoftware.Utilities
{
	public class CameraShake : MonoBehaviour
	{
		// Seconds one shake takes at speed 1.
		const float ShakePeriod = 0.1f;
		const float MinAmplitude = 0.01f;

		public static CameraShake instance;
		public static bool isShaking;

		public List<Camera> cameras = new List<Camera>();

		List<Camera> shakenCameras = new List<Camera>();
		List<Vector3> restPositions = new List<Vector3>();
		List<Quaternion> restRotations = new List<Quaternion>();
		Coroutine shakeRoutine;

		protected virtual void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Each shake is one full swing of every camera in instance.cameras, by up to
		/// shakeAmount * distance in local position and rotationAmount degrees in rotation; after each
		/// the swing shrinks by the decay fraction. A shake count of 0 or less shakes until the swing
		/// has died away. A new shake replaces one still running.
		/// </summary>
		public static void Shake(int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay)
		{
			if (instance == null)
				return;
			CancelShake();
			instance.shakeRoutine = instance.StartCoroutine(instance.DoShake(numberOfShakes, shakeAmount, rotationAmount, distance, speed, decay));
		}

		/// <summary>
		/// Stops a running shake and puts the cameras back where they were.
		/// </summary>
		public static void CancelShake()
		{
			if (instance == null || !isShaking)
				return;
			if (instance.shakeRoutine != null)
				instance.StopCoroutine(instance.shakeRoutine);
			instance.shakeRoutine = null;
			instance.Restore();
		}

		IEnumerator DoShake(int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay)
		{
			isShaking = true;
			shakenCameras.Clear();
			restPositions.Clear();
			restRotations.Clear();
			foreach (Camera cam in cameras)
			{
				if (cam == null)
					continue;
				shakenCameras.Add(cam);
				restPositions.Add(cam.transform.localPosition);
				restRotations.Add(cam.transform.localRotation);
			}

			float amplitude = 1.0f;
			float phase = 0.0f;
			int shakesLeft = numberOfShakes;
			while (amplitude > MinAmplitude && (numberOfShakes <= 0 || shakesLeft > 0))
			{
				phase += Time.deltaTime * speed / ShakePeriod;
				while (phase >= 1.0f)
				{
					phase -= 1.0f;
					amplitude *= 1.0f - Mathf.Clamp01(decay);
					shakesLeft--;
				}
				float swing = amplitude * Mathf.Sin(phase * 2.0f * Mathf.PI);
				for (int i = 0; i < shakenCameras.Count; i++)
				{
					if (shakenCameras[i] == null)
						continue;
					shakenCameras[i].transform.localPosition = restPositions[i] + shakeAmount * (distance * swing);
					shakenCameras[i].transform.localRotation = restRotations[i] * Quaternion.Euler(rotationAmount * swing);
				}
				yield return null;
			}
			shakeRoutine = null;
			Restore();
		}

		void Restore()
		{
			for (int i = 0; i < shakenCameras.Count; i++)
			{
				if (shakenCameras[i] == null)
					continue;
				shakenCameras[i].transform.localPosition = restPositions[i];
				shakenCameras[i].transform.localRotation = restRotations[i];
			}
			shakenCameras.Clear();
			isShaking = false;
		}
	}
}
