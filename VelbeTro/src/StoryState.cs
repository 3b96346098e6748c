/*
 * Records, for one story Name, whether it has been read and whether its quiz was finished.
 */
namespace VelbeTro
{
    using Xamarin.Forms;

    #region Story States
    // StoryStates are saved in UserSettings.

    public class StoryState
    {
        public string Name { get; set; }

        public bool BeenRead { get; set; }

        public bool CompletedQuiz { get; set; }
    }

    #endregion
}
