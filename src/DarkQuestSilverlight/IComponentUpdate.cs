/*
 * Contract for per-update work that receives two float time values.
 */
namespace DarkQuestSilverlight
{
    public interface IComponentUpdate
    {
        void Update(float elapsed_time, float elapsed_time_start);
    }
}
