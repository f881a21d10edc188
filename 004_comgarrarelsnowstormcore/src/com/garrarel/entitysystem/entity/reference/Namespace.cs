// Imported by the game; nothing in it is used.
namespace com.garrarel.entitysystem.entity.reference
{
}
