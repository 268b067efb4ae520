// Stand-in for Soomla's Reward: what a social action may give when it succeeds.
namespace Soomla
{
    public abstract class Reward
    {
        public string ID;
        public string Name;

        public abstract bool Give();
    }
}
