using System.Collections.Generic;
using Xamarin.Forms;

namespace TeltaRen
{
    /// <summary>
    /// The description blocks of a les or vak, one under the other.
    /// </summary>
    public class MultiContent : StackLayout
    {
        public MultiContent(string titel, List<Content> content)
        {
            Spacing = 0;
            Children.Add(MELNEMEX.BuildStackFromContent(content));
        }
    }

    /// <summary>
    /// The extra description blocks of a les.
    /// </summary>
    public class MultiContentExtra : StackLayout
    {
        public MultiContentExtra(string titel, List<ContentExtra> content)
        {
            Spacing = 0;
            Children.Add(MELNEMEX.BuildStackFromContentExtra(content));
        }
    }
}
