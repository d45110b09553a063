/*
 * Extends IControllerTemplate with three read-only axes of type IControllerTemplateAxis for the
 * two pedals and slide.
 */
namespace Rewired {
    public interface IFlightPedalsTemplate : IControllerTemplate {
        // Properties
        IControllerTemplateAxis leftPedal { get; }
        IControllerTemplateAxis rightPedal { get; }
        IControllerTemplateAxis slide { get; }
    }
}
