/*
 * Phone-idiom stories page: reuses the tablet page's behaviour and sets CurrentStoryGroup to the
 * given group after the base constructor runs.
 */
using VelbeTro.Controls;
using VelbeTro.Globals;
using Newtonsoft.Json;
using Xamarin.Forms;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;
using Newtonsoft.Json.Linq;

namespace VelbeTro
{
    public class StoriesPagePhone : StoriesPageTablet
    {
        public StoriesPagePhone(StoryGroupItem storyGroup) : base(storyGroup)
        {
            CurrentStoryGroup = storyGroup;
        }
    }
}
