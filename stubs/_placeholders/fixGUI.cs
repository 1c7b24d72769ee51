// Placeholders of part "fixGUI" for types owned by other parts; the lead deletes this folder.
namespace Sandbox.Game.SessionComponents
{
}
