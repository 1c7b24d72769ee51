/*
 * Declares a class with no members, fields or behaviour.
 */
namespace Medieval.Definitions.Entities
{
    public class MyMechanicalRopeAttDefinition
    {
    }
}
