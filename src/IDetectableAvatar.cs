/// <summary>
/// A list row with an avatar that AvatarVisibilityDetector loads once the row is shown.
/// </summary>
public interface IDetectableAvatar
{
    AvatarImage Avatar { get; }
    AvatarVisibilityDetector.Meta AvatarMeta { get; }
}
