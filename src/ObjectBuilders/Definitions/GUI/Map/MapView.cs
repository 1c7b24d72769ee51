/*
 * The render layers of one map view, written as repeated Layer elements with no wrapper; the list
 * starts empty rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ObjectBuilders.GUI.Map;

namespace ObjectBuilders.Definitions.GUI.Map
{
  public class MapView
  {
    [XmlElement("Layer")]
    public List<MyObjectBuilder_PlanetMapRenderLayer> Layers = new List<MyObjectBuilder_PlanetMapRenderLayer>();
  }
}
