/*
 * Declares an interface of four methods: two switch callbacks and two string getters.
 */
namespace Shell.Utils
{
    public interface PageHandlerDelegate
    {
        void onSwitchedTo(object parameter);
        void onSwitchedFrom();
        string getPageName();
        string getTrackingKey();
    }
}
