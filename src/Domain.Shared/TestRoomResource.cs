namespace Zalvotia.Ics.TestRoom.Localization;

/// <summary>The module's texts, in TestRoomResource.resx beside this file.</summary>
public class TestRoomResource
{
}
