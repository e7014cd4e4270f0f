using Xunit;
public class Smoke { [Fact] public void Runs() { Scenes.Load(1); UnityEngine.FrameDriver.Frame(); } }
