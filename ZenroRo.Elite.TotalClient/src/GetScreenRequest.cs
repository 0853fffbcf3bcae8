/*
 * Requests a screen image with optional width and height, and a FullScreen flag that defaults to
 * false.
 */
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using System.ComponentModel.DataAnnotations;

namespace ZenroRo.Elite.TotalClient
{
    public record GetScreenRequest
    {
        public int? Width { get; set; }

        public int? Height { get; set; }

        public bool FullScreen { get; set; } = false;

    }
}
