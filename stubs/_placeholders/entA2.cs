// Placeholders of part "entA2" for types owned by other parts; the lead deletes this folder.

namespace VRage.Game.Entity
{
}
