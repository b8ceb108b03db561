/*
 * Applies mute and solo toggles to a list of parts. Before a solo starts, it keeps a snapshot of
 * each part's mute state so that ending the solo can put those states back. A solo is exclusive:
 * the soloed part is unmuted and every other part is muted.
 */
namespace JustSing.Core;

/// Mute / solo rules shared with the app.
public sealed class MixFlags
{
    /// <summary>
    /// Part id → mute state before the solo; null when no snapshot is pending.
    /// </summary>
    private Dictionary<string, bool>? _mutesBeforeSolo;

    public void Reset() => _mutesBeforeSolo = null;

    public void ToggleSolo(IList<Part> parts, string id)
    {
        // First throws if no part has this id.
        var part = parts.First(p => p.Id == id);
        if (part.IsSolo)
        {
            RestoreAfterSolo(parts);
            return;
        }

        _mutesBeforeSolo = parts.ToDictionary(p => p.Id, p => p.IsMuted);
        foreach (var p in parts)
        {
            p.IsSolo = p.Id == id;
            p.IsMuted = p.Id != id;
        }
    }

    public void ToggleMute(IList<Part> parts, string id)
    {
        var part = parts.First(p => p.Id == id);
        var anySolo = parts.Any(p => p.IsSolo);

        // Unmuting a muted part during a solo ends the solo, keeps the other parts' current mutes
        // and drops the snapshot.
        if (anySolo && part.IsMuted)
        {
            foreach (var p in parts) p.IsSolo = false;
            part.IsMuted = false;
            _mutesBeforeSolo = null;
            return;
        }

        // Muting the soloed part restores the pre-solo mutes, then mutes that part.
        if (anySolo && part.IsSolo)
        {
            RestoreAfterSolo(parts);
            part.IsMuted = true;
            return;
        }

        part.IsMuted = !part.IsMuted;
    }

    private void RestoreAfterSolo(IList<Part> parts)
    {
        foreach (var p in parts) p.IsSolo = false;
        // Parts added after the snapshot keep their current mute state.
        if (_mutesBeforeSolo is not null)
        {
            foreach (var p in parts)
                if (_mutesBeforeSolo.TryGetValue(p.Id, out var wasMuted)) p.IsMuted = wasMuted;
        }

        _mutesBeforeSolo = null;
    }
}
