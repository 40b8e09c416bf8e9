/*
 * Fixed row for the about screen: a timing's name and its formatted text.
 */
namespace BridaVo.ViewModel.About
{
    class StartupTimingViewModel
    {
        public StartupTimingViewModel(string name, string timing)
        {
            Name = name;
            Timing = timing;
        }

        public string Name { get; }
        public string Timing { get; }
    }
}
