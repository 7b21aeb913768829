// Stand-in for the jailbreak check of the phone builds: this machine is no jailbroken phone.
public static class JailbreakChecker
{
    public static bool IsJailbroken() { return false; }
}
