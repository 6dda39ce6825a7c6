namespace time.track.logic
{
    public class Coordinates
    {
        /// <summary>
        /// One point as "latitude,longitude".
        /// </summary>
        public string coordinates { get; set; }
    }
}
