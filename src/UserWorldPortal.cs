/// <summary>
/// The portal into user worlds. It keeps the portal's x position along the run, which moves with
/// the world when the world is shifted back to the origin.
/// </summary>
public static class UserWorldPortal
{
	static float mPortalPosX = 0.0f;

	public static void ResetRound()
	{
		mPortalPosX = 0.0f;
	}

	/// <summary>
	/// offset is the x shift applied to the world (negative when it moves back to the origin).
	/// </summary>
	public static void PlayerTeleported(float offset)
	{
		mPortalPosX += offset;
	}
}
