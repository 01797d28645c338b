// Stand-in for FMOD Studio's sound event handle (FMOD.Studio), named by the menu section's third parameter.
namespace FMOD.Studio {
    public class EventInstance { }
}
