namespace time.track.logic
{
    public enum SortDirection
    {
        Asc
    }
}
