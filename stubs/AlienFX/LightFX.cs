// Stands in for the AlienFX lighting SDK wrapper: a device stand-in with one device that keeps the colours set and lights nothing.
using System;
using System.Collections.Generic;

namespace AlienFXManagedWrapper
{
	public enum LFX_Result
	{
		LFX_Success,
		LFX_Error_NoInit
	}

	[Flags]
	public enum LFX_Position : uint
	{
		LFX_POSITION_INDEX_0 = 1 << 0,
		LFX_POSITION_INDEX_1 = 1 << 1,
		LFX_POSITION_INDEX_2 = 1 << 2,
		LFX_POSITION_INDEX_3 = 1 << 3,
		LFX_POSITION_INDEX_4 = 1 << 4,
		LFX_POSITION_INDEX_5 = 1 << 5,
		LFX_POSITION_INDEX_6 = 1 << 6,
		LFX_POSITION_INDEX_7 = 1 << 7,
		LFX_POSITION_INDEX_8 = 1 << 8,
		LFX_POSITION_ALL = (1 << 9) - 1
	}

	public struct LFX_ColorStruct
	{
		public byte red;
		public byte green;
		public byte blue;
		public byte brightness;
	}

	public interface ILightFXController
	{
		LFX_Result LFX_Reset();
		LFX_Result LFX_Update();
		LFX_Result LFX_Light(LFX_Position position, uint color);
		LFX_Result LFX_Release();
	}

	/// <summary>
	/// Lights are set per position as ARGB values (brightness in the top byte); Update makes the set
	/// colours the shown ones, Reset clears the set ones.
	/// </summary>
	public class LightFXController : ILightFXController
	{
		bool initialized;
		Dictionary<LFX_Position, uint> pending = new Dictionary<LFX_Position, uint>();

		public Dictionary<LFX_Position, uint> shown = new Dictionary<LFX_Position, uint>();

		public LFX_Result LFX_Initialize()
		{
			initialized = true;
			return LFX_Result.LFX_Success;
		}

		public LFX_Result LFX_GetNumDevices(ref uint numDevices)
		{
			if (!initialized)
				return LFX_Result.LFX_Error_NoInit;
			numDevices = 1;
			return LFX_Result.LFX_Success;
		}

		public LFX_Result LFX_Reset()
		{
			if (!initialized)
				return LFX_Result.LFX_Error_NoInit;
			pending.Clear();
			return LFX_Result.LFX_Success;
		}

		public LFX_Result LFX_Update()
		{
			if (!initialized)
				return LFX_Result.LFX_Error_NoInit;
			shown = new Dictionary<LFX_Position, uint>(pending);
			return LFX_Result.LFX_Success;
		}

		public LFX_Result LFX_Light(LFX_Position position, uint color)
		{
			if (!initialized)
				return LFX_Result.LFX_Error_NoInit;
			for (int i = 0; i < 9; i++)
			{
				LFX_Position single = (LFX_Position)(1u << i);
				if ((position & single) != 0)
					pending[single] = color;
			}
			return LFX_Result.LFX_Success;
		}

		public LFX_Result LFX_Release()
		{
			initialized = false;
			pending.Clear();
			shown.Clear();
			return LFX_Result.LFX_Success;
		}
	}
}
