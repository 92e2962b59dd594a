/*
 * Declares a queue set up with interval and stay times and ticked through OnUpdate, plus
 * per-message callbacks.
 */
namespace DaldeTro
{
    public interface IMessageQueue
    {
        void Init(float interval, float stay);
        void RegistPanel(PanelType type);
        void OnUpdate(float delta);
    }

    public interface IMessage<T>
    {
        void OnMessageTrigger(T msg);
        void OnMessageHide();
        void OnMessageOver();
    }
}
