/*
 * Permission names for Y records, each built on its parent's prefix: Default is TestRoom.YRecord
 * and Close is TestRoom.YRecord.Close.
 */
namespace Zalvotia.Ics.TestRoom.Permissions;

public static class TestRoomPermissions
{
    public const string GroupName = "TestRoom";

    public static class YRecord
    {
        public const string Default = GroupName + ".YRecord";
        public const string ViewAlert = Default + ".ViewAlert";
        public const string Close = Default + ".Close";
        public const string Retransmission = Default + ".Retransmission";
    }
}
