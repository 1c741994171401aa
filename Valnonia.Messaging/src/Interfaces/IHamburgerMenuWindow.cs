/*
 * Window contract with one call that toggles its hamburger menu.
 */
namespace Valnonia.Messaging.Interfaces;

public interface IHamburgerMenuWindow
{
    void ToggleHamburgerMenu();
}
