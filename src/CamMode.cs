// Behaviour of CameraManager: None is also "keep the current mode" after a GoTo.
public enum CamMode
{
    None,
    Basic,
    FollowTarget,
    RotateAround,
    AlignWithTrack,
    GoTo
}
