// How a track is walked: Roundtrip (out and back, the default value) or Loop (content "type_trajet" = "boucle").
public enum TrackOrientation
{
    Roundtrip,
    Loop
}
