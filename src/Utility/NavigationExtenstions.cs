/*
 * Extension methods on Xamarin.Forms INavigation that find or remove pages in the navigation stack
 * by the simple type name of the page class, ignoring its namespace. Each swallows exceptions: the
 * removers then do nothing and the checks return false.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace DebtCollectionApp.Utility
{
    public static class NavigationExtenstions
    {
        public static void RemovePagefromStack(this INavigation navigation, string NamePage)
        {
            try
            {
                // Removes only the first matching page, counting from the bottom of the stack,
                // then stops iterating.
                foreach (Page page in navigation.NavigationStack)
                    if (page.GetType().Name == NamePage) { navigation.RemovePage(page); break; }
            }
            catch (Exception e) { }
        }
        public static void RemovePageDuplicated(this INavigation navigation, string NamePage)
        {
            try
            {
                int count = 0;
                foreach (Page page in navigation.NavigationStack)
                {
                    if (page.GetType().Name == NamePage){count++;}

                    // Only matches raise count, so the first page to push it past 1 is the second
                    // match, and only that page is removed. For example, stack [A, B, A, A] with
                    // "A" removes the page at index 2 and keeps those at 0 and 3.
                    if (count <= 1)continue;
                    navigation.RemovePage(page);
                    break;
                }
            }
            catch (Exception e) { }
        }
        public static bool CheckIfExist(this INavigation navigation, string NamePage)
        {
            try
            {
                foreach (Page page in navigation.NavigationStack)
                    if (page.GetType().Name == NamePage) { return true; }
                return false;
            }
            catch (Exception e) { return false; }
        }

        public static bool CheckLastPage(this INavigation navigation, string NamePage)
        {
            try
            {
                // The last element of NavigationStack is the page currently on top.
                var page = navigation.NavigationStack.LastOrDefault();
                if (page != null)
                    return page.GetType().Name == NamePage;

                return false;
            }
            catch (Exception e) { return false; }
        }
    }
}
