/*
 * Checks two rules on their own: how FooterNativeUri parses a native: string into a lowercased
 * action, percent-decoded data and query values and writes it back, and how ErrorBuilder lays out
 * its report with and without a stack frame.
 */
using System;
using System.Diagnostics;
using AlriRo;
using AlriRo.Footer;
using Xunit;

/// <summary>The rules the bridge rests on: native URIs, error reports.</summary>
public class RuleTests
{
    [Fact]
    public void FooterNativeUriParsesAndWritesBack()
    {
        var uri = FooterNativeUri.Parse("NATIVE:Camera/a%20b?email=x%40y.z&prompt");
        Assert.Equal("camera", uri.Action);
        Assert.Equal("a b", uri.Data);
        Assert.Equal("x@y.z", uri.QueryValues["email"]);
        Assert.Null(uri.QueryValues["prompt"]);
        // Writing back lowercases the scheme and action, re-encodes the data and gives a key
        // without a value a trailing '=', so the bare prompt goes out as prompt=.
        Assert.Equal("native:camera/a%20b?email=x%40y.z&prompt=", uri.ToString());

        // With no encoded query, everything after the action, ?q=1 included, stays in Data and
        // QueryValues is empty.
        var plain = FooterNativeUri.Parse("native:browse/http://a.example.com/?q=1");
        Assert.Equal("http://a.example.com/?q=1", plain.Data);
        Assert.Empty(plain.QueryValues);
        Assert.Null(FooterNativeUri.Parse("native:home/").Data);
        Assert.Equal("native:home/", FooterNativeUri.Parse("native:home").ToString());
        Assert.False(FooterNativeUri.IsNativeUri(" "));
        Assert.Throws<ArgumentOutOfRangeException>(() => FooterNativeUri.Parse("http://a"));
    }

    /// <summary>
    /// StackFrame(0) is this helper's own frame, so the report names Report as the method, while
    /// its int parameter shows only as None trackable.
    /// </summary>
    static string Report(ErrorBuilder builder, int a) => builder.Build(new StackFrame(0));

    [Fact]
    public void ErrorBuilderBuildNamesTheMethodItsParametersAndTheTrackedValues()
    {
        // Without a frame, Method stays empty and Parameters reads None.; each tracked value is
        // written as value:x (Type), and null as value:null.
        var built = ErrorBuilder.New(new InvalidOperationException("boom"), true).SetDescription("d").SetClass("C").SetTracked(1, null).Build();
        Assert.StartsWith("Description: d Class: C Method:  Parameters: None. Tracked values:  value:1 (Int32) value:null Message: boom Type: InvalidOperationException Time: ", built);

        var framed = Report(ErrorBuilder.New(new Exception("x")), 0);
        Assert.Contains("Description: No description. Class:  Method: Report Parameters: None trackable. Tracked values: None tracked.", framed);
    }
}
