/*
 * Reads one unit setting by name and refreshes the menu control.
 */
namespace ZenreRia.PresentationLayer.Commands.TargetInterfaces
{
    public interface IUnitConfigurationReader
    {
        string UnitReadSettingByName(string name);
		void RefreshMenuControl();
    }
}
