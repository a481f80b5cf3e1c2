using Xunit;

// Xamarin.Forms keeps static state (Application.Current, Device, MessagingCenter): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
