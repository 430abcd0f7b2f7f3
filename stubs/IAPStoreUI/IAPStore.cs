// Stand-in for the IAP store UI package (IAPStoreUI): the game imports the namespace but calls nothing of it; nothing
// is bought here.
namespace IAPStoreUI
{
    public static class IAPStore { }
}
