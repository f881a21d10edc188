// Imported by the game's templates; nothing in it is used.
namespace com.garrarel.snowstorm.core.level.component
{
}
