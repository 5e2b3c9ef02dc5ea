/*
 * Keeps overlays as a whole set through Load and Save, while Add, Remove and AddPredefined edit
 * entries and return Result.
 */
using CSharpFunctionalExtensions;
using User.Interfaces.Models;

namespace User.Interfaces;

public interface IOverlaysRepository
{
    SOverlays Load();
    
    void Check();
    
    void Save(SOverlays overlays);
    
    Result Add(string objectId, string fileName);
    
    Result Remove(string objectId);
    
    Result AddPredefined();
}
