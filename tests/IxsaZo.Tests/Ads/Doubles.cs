using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Ads;
using IxsaZo.Api;
using IxsaZo.Playback;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.Tests.Ads;

/// <summary>
/// BaseAudioPlayer's State, Context, Track and CurrentPlaybackTime have internal abstract setters,
/// so no subclass compiles outside the app. This one is emitted at run time, with the app's
/// access checks waived; each abstract property reads a public field "f" + its name.
/// </summary>
static class TestPlayer
{
    private static readonly Type Type = Emit();
    private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

    public static BaseAudioPlayer Create() => (BaseAudioPlayer)Activator.CreateInstance(Type);

    /// <summary>Sets a property's value and raises PropertyChanged, as the app's player does.</summary>
    public static void Set(this BaseAudioPlayer player, string property, object value)
    {
        Type.GetField("f" + property).SetValue(player, value);
        typeof(BaseAudioPlayer).GetMethod("OnPropertyChanged", Hidden).Invoke(player, new object[] { property });
    }

    public static void Play(this BaseAudioPlayer player) => player.Set(nameof(BaseAudioPlayer.State), BaseAudioPlayer.PlayerState.Playing);

    private static Type Emit()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("IxsaZo.Tests.Players"), AssemblyBuilderAccess.Run);
        assembly.SetCustomAttribute(new CustomAttributeBuilder(
            typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }),
            new object[] { typeof(BaseAudioPlayer).Assembly.GetName().Name }));
        var type = assembly.DefineDynamicModule("Players").DefineType("Player", TypeAttributes.Public, typeof(BaseAudioPlayer));
        foreach (var property in typeof(BaseAudioPlayer).GetProperties())
        {
            if (property.GetMethod?.IsAbstract != true) continue;
            var field = type.DefineField("f" + property.Name, property.PropertyType, FieldAttributes.Public);
            foreach (var accessor in new[] { property.GetMethod, property.GetSetMethod(true) })
            {
                if (accessor == null) continue;
                var setter = accessor.ReturnType == typeof(void);
                var method = type.DefineMethod(accessor.Name, accessor.Attributes & ~(MethodAttributes.Abstract | MethodAttributes.NewSlot),
                    accessor.ReturnType, setter ? new[] { property.PropertyType } : Type.EmptyTypes);
                var il = method.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                if (setter) il.Emit(OpCodes.Ldarg_1);
                il.Emit(setter ? OpCodes.Stfld : OpCodes.Ldfld, field);
                il.Emit(OpCodes.Ret);
                type.DefineMethodOverride(method, accessor);
            }
        }
        return type.CreateType();
    }
}

/// <summary>Everything allowed at once, with no minimum interval or account age.</summary>
class VideoRules : IVideoAdRuleContainer, VideoAdManager.IAdRuleContainer
{
    public TimeSpan? MinimumTimeBetweenPrerolls { get; set; } = TimeSpan.Zero;
    public TimeSpan? MinimumTimeBetweenMidrolls { get; set; } = TimeSpan.Zero;
    public TimeSpan? PrerollMinimumAccountAge { get; set; } = TimeSpan.Zero;
    public TimeSpan? MidrollMinimumAccountAge { get; set; } = TimeSpan.Zero;
    public bool PrerollsEnabled { get; set; } = true;
    public bool MidrollsEnabled { get; set; } = true;
    public TimeSpan? SessionTimeout { get; set; }
}

class AudioRules : IAudioAdRuleContainer
{
    public bool PrerollsEnabled { get; set; } = true;
    public bool MidrollsEnabled { get; set; } = true;
    public TimeSpan? Interval { get; set; } = TimeSpan.Zero;
    public TimeSpan? MinimumTimeBetweenAudioAds(AdBlock.AdPosition position) => Interval;
    public int? MaxAdsPerBlock(AdBlock.AdPosition position) => null;
    public TimeSpan? Duration(AdBlock.AdPosition position) => null;
    public int? Width(AdBlock.AdPosition position) => null;
    public int? Height(AdBlock.AdPosition position) => null;
}

/// <summary>Answers the "mobile" setting group; loads NetworkSettings.Instance through IxsaZoAPI.TestInstance.</summary>
class AdServer : HttpMessageHandler
{
    private static readonly Lazy<Task> Loaded = new Lazy<Task>(() =>
    {
        IxsaZoAPI.InitTestInstance(new AdServer());
        return NetworkSettings.Instance.Load(IxsaZoAPI.TestInstance, CancellationToken.None);
    });

    public static Task LoadNetworkSettings() => Loaded.Value;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        const string json = "[{\"key\":\"mobile\",\"settings\":[{\"key\":\"max_ad_frequency\",\"value\":\"60\"}]}]";
        return Task.FromResult(request.Method == HttpMethod.Get && request.RequestUri.AbsolutePath.EndsWith("/setting_groups/mobile")
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
            : new HttpResponseMessage(HttpStatusCode.NotFound));
    }
}

/// <summary>Members; a premium one holds the network's premium service.</summary>
static class Members
{
    public static Member SignedUp(TimeSpan ago) => new Member { SignupDate = DateTimeOffset.Now - ago };

    public static Member Premium()
    {
        Config.Instance ??= new IxsaZo.Android.CR.Config();
        var service = new Service { Key = Config.Instance.PremiumServiceKey };
        return new Member { Subscriptions = new List<Subscription> { new Subscription { Status = "active", Services = new List<Service> { service } } } };
    }
}
