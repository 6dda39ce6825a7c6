namespace time.track.logic
{
    public enum Sentido
    {
        OriginalFinal,
        FinalOriginal
    }
}
