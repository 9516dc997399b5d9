using System.IO.IsolatedStorage;

namespace RingTone.Tests
{
    // What the tests do as the phone and its user.
    public static class Phone
    {
        public static void EmptyIsolatedStore()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
        }
    }
}
