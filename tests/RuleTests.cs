using System;
using System.Collections.Generic;
using System.Diagnostics;
using AlriRo;
using AlriRo.Footer;
using AlriRo.TelmeZa;
using Xunit;

/// <summary>The rules the bridge rests on: routing, native URIs, error reports.</summary>
public class RuleTests
{
    class Routed : ANBridge
    {
        public readonly List<string> Calls = new List<string>();
        public Routed() : base("jwt", new TelmeZaUnitOfWork()) { }
        internal override void Phone(string value) => Calls.Add("Phone " + value);
        internal override void Mail(string value) => Calls.Add("Mail " + value);
        internal override void Map(string value) => Calls.Add("Map " + value);
        internal override void SMS(string value) => Calls.Add("SMS " + value);
        internal override void Rate(string value) => Calls.Add("Rate " + value);
        internal override void View(string value) => Calls.Add("View " + value);
        internal override void Browse(string value) => Calls.Add("Browse " + value);
        internal override void Camera(string value) => Calls.Add("Camera " + value);
        internal override void PushLog() => Calls.Add("PushLog");
    }

    [Fact]
    public void TryExecuteRoutesSchemesCommandsAndTheRest()
    {
        var _ = global::Phone.Device;
        var bridge = new Routed();
        Assert.False(bridge.TryExecute("https://a.example.com/"));
        Assert.False(bridge.TryExecute("unsafe:file:///x.html"));
        Assert.False(bridge.TryExecute("native:ionic/x"));
        Assert.False(bridge.TryExecute(""));
        Assert.True(bridge.TryExecute("TEL:1"));
        Assert.True(bridge.TryExecute("mailto:a@b.c"));
        Assert.True(bridge.TryExecute("map:here"));
        Assert.True(bridge.TryExecute("sms:"));
        Assert.True(bridge.TryExecute("rate:store"));
        Assert.True(bridge.TryExecute("native:camera/a/b"));
        Assert.True(bridge.TryExecute("native:pushlog"));
        Assert.True(bridge.TryExecute("native:unknown/x"));
        Assert.True(bridge.TryExecute("whatsapp://send"));
        Assert.True(bridge.AddEvent("Extra", o => null));
        Assert.False(bridge.AddEvent("extra", o => null));
        Assert.Equal(new[] { "Phone TEL:1", "Mail mailto:a@b.c", "Map map:here", "SMS sms:", "Rate store", "Camera a/b", "PushLog", "View native:unknown/x", "Browse whatsapp://send" }, bridge.Calls);
    }

    [Fact]
    public void FooterNativeUriParsesAndWritesBack()
    {
        var uri = FooterNativeUri.Parse("NATIVE:Camera/a%20b?email=x%40y.z&prompt");
        Assert.Equal("camera", uri.Action);
        Assert.Equal("a b", uri.Data);
        Assert.Equal("x@y.z", uri.QueryValues["email"]);
        Assert.Null(uri.QueryValues["prompt"]);
        Assert.Equal("native:camera/a%20b?email=x@y.z&prompt=", uri.ToString());

        var plain = FooterNativeUri.Parse("native:browse/http://a.example.com/?q=1");
        Assert.Equal("http://a.example.com/?q=1", plain.Data);
        Assert.Empty(plain.QueryValues);
        Assert.Null(FooterNativeUri.Parse("native:home/").Data);
        Assert.Equal("native:home/", FooterNativeUri.Parse("native:home").ToString());
        Assert.False(FooterNativeUri.IsNativeUri(" "));
        Assert.Throws<ArgumentOutOfRangeException>(() => FooterNativeUri.Parse("http://a"));
    }

    static string Report(ErrorBuilder builder, int a) => builder.Build(new StackFrame(0));

    [Fact]
    public void ErrorBuilderBuildNamesTheMethodItsParametersAndTheTrackedValues()
    {
        var built = ErrorBuilder.New(new InvalidOperationException("boom"), true).SetDescription("d").SetClass("C").SetTracked(1, null).Build();
        Assert.StartsWith("Description: d Class: C Method:  Parameters: None. Tracked values:  value:1 (Int32) value:null Message: boom Type: InvalidOperationException Time: ", built);

        var framed = Report(ErrorBuilder.New(new Exception("x")), 0);
        Assert.Contains("Description: No description. Class:  Method: Report Parameters: None trackable. Tracked values: None tracked.", framed);
    }
}
