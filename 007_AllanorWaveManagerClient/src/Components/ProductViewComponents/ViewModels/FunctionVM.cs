/*
 * Wraps a FunctionDTO as read-only display properties for one radio function. It turns raw fields
 * into labels: it blanks an all-zero BSSID, replaces a missing channel with a role-dependent
 * placeholder, names the role, and summarizes signal or association count. The explicit cast hands
 * back the wrapped DTO reference.
 */
using System.Text.Json;

using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class FunctionVM
    {
        FunctionDTO _model;

        public static explicit operator FunctionDTO(FunctionVM vm) { return vm._model; }
        public FunctionVM(FunctionDTO dTO)
        {
            _model = dTO;
        }

        public int Id { get => _model.Id; }

        public int ElementId { get => _model.ElementId; }
        public int Index { get => _model.Index; }

        public string? Ssid { get => _model.Ssid; }

        public string? ProductId { get => _model.ProductId; }

        /// <summary>
        /// Colons are stripped before comparing with twelve zeros, so "00:00:00:00:00:00" shows as
        /// empty; any other value, including null, is returned as stored.
        /// </summary>
        public string? BSsid { get => _model.BSsid?.Replace(":", "") != "000000000000" ? _model.BSsid : ""; }

        public string BandLabel { get => _model.Band.GetDescription(); }
        public string ChannelLabel
        {
            get
            {
                // A positive channel shows as its number. Zero or a negative value falls back to a
                // placeholder chosen by role, and roles without a case here, such as Mesh, give an
                // empty string.
                if (_model.Channel > 0) return _model.Channel.ToString();
                else
                {
                    switch (_model.Role)
                    {
                        case ETypeRole.InfraClient: return "NC";
                        case ETypeRole.AccessPoint: return "...";
                        case ETypeRole.AdHoc: return "NC";
                        case ETypeRole.IsIsolatingAP: return "...";
                        default: return "";
                    }
                }
            }
        }
        public string SecurityLabel { get => _model.Security.GetDescription(); }
        public string RoleLabel
        {
            get
            {
                switch (_model.Role)
                {
                    case ETypeRole.InfraClient: return "Client";
                    // An access point flagged IsIsolatingAP gets the same label as the
                    // IsIsolatingAP role.
                    case ETypeRole.AccessPoint: return _model.IsIsolatingAP ? "IsIsolatingAP Access Point" : "Access Point";
                    case ETypeRole.AdHoc: return "Ad hoc";
                    case ETypeRole.Mesh: return "Mesh";
                    case ETypeRole.RangeExtender: return "Range-extender";
                    case ETypeRole.IsIsolatingAP: return "IsIsolatingAP Access Point";
                    default: return "";
                }
            }
        }
        public string AssociationLabel
        {
            get
            {
                switch (Role)
                {
                    // A client shows its signal only above -110 dBm, and "-" at -110 or below; for
                    // example, -65 with 80 gives "-65 dBm (80%)".
                    case ETypeRole.InfraClient: return _model.Signal_dBm > -110 ? $"{_model.Signal_dBm} dBm ({_model.SignalPrct}%)" : "-";
                    case ETypeRole.Mesh:
                        // Mesh counts peers and access points count clients, in the singular for
                        // exactly 1. A count of zero gives an empty string, and for access points
                        // so does a negative count.
                        switch (_model.AssociationsNumber)
                        {
                            case 0: return "";
                            case 1: return $"{_model.AssociationsNumber} Peer";
                            default: return $"{_model.AssociationsNumber} Peers";
                        }
                    case ETypeRole.AccessPoint:
                    case ETypeRole.IsIsolatingAP:
                        switch (_model.AssociationsNumber)
                        {
                            case <= 0: return "";
                            case 1: return $"{_model.AssociationsNumber} Client";
                            default: return $"{_model.AssociationsNumber} Clients";
                        }
                    default: return "";
                }
            }
        }
        public ETypeRole Role { get => _model.Role; }

        public string ChartColor { get =>_model.ChartColor; }
    }
}
