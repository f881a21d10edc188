// Imported by the offline request queue; nothing in it is used.
namespace com.garrarel.snowstorm.rpc.messaging.rpc
{
}
