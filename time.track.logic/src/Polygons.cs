/*
 * Holds a polygon's id, the idZones it belongs to, its type, its radius kept as text, and its
 * coordinates.
 */
using System;
using System.Collections.Generic;

namespace time.track.logic
{
    public class Polygons
    {
        public Guid idPolygons { get; set; }
        public string idZones { get; set; }
        public string type { get; set; }
        public string radius { get; set; }
        public List<Coordinates> coordinates { get; set; }
    }
}
