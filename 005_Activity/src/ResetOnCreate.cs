 /// <summary>
 /// Contract for types that expose a CreateReset method.
 /// </summary>
 public interface ResetOnCreate
 {
    void CreateReset();
 }
