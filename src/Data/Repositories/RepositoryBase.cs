using Microsoft.EntityFrameworkCore;
using Bridatec.Data.Models;

namespace Bridatec.Data.Repositories;

/// <summary>
/// Generic Repository Base Class for common repository functions
/// </summary>
/// <typeparam name="TEntity">Entity object that the repository serves</typeparam>
public abstract class RepositoryBase<TEntity> : IRepository<TEntity>
    where TEntity : ModelBase
{
    protected readonly ApplicationDbContext _context;

    private readonly DbSet<TEntity> _dbSet;

    protected RepositoryBase(ApplicationDbContext context)
    {
        _context = context;
        // Cached once, so every call in this repository works on the TEntity set of this context.
        _dbSet = _context.Set<TEntity>();
    }

    /// <summary>
    /// Returns Current DbContext
    /// </summary>
    public ApplicationDbContext Context => _context;

    /// <summary>
    /// Returns The Entity With the given key
    /// </summary>
    /// <param name="id">Find argument, like primary key column value</param>
    /// <returns>Entity with the given primary key column value, If not found returns null</returns>
    public virtual async Task<TEntity> Find(object id)
    {
        // FindAsync first checks entities the context already tracks, and only queries the
        // database if none match.
        return await _dbSet.FindAsync(id);
    }

    /// <summary>
    /// Returns first row of the relevant entity
    /// </summary>
    /// <returns>First Entity</returns>
    public virtual async Task<TEntity> FirstOrDefault()
    {
        return await _dbSet.FirstOrDefaultAsync();
    }

    /// <summary>
    /// Adds a new record to database with context state Added.
    /// Context State: Added - EntityFramework will insert a new row to the database
    /// The entity gets a new Guid as its Id, is marked active and
    /// its creation date is set.
    /// </summary>
    /// <param name="entity">Entity to be inserted</param>
    public virtual void Insert(TEntity entity)
    {
        // Any Id, IsActive or DateCreated set by the caller is overwritten.
        entity.Id = Guid.NewGuid();
        entity.IsActive = true;
        entity.DateCreated = DateTime.Now;
        _dbSet.Add(entity);
    }

    /// <summary>
    /// Updates a record with the given values using given entity as the source of data.
    /// All columns of the entity are marked as modified. Only the primary key is 
    /// used to find the relevant row. Other columns are used to update the row.
    /// </summary>
    /// <param name="entityToUpdate">Data for the Entity to be updated</param>
    public virtual void Update(TEntity entityToUpdate)
    {
        entityToUpdate.DateModified = DateTime.Now;
        // Attaching and then marking Modified makes the save write every column, so fields left
        // unset on a detached entity overwrite stored values.
        _dbSet.Attach(entityToUpdate);
        _context.Entry(entityToUpdate).State = EntityState.Modified;
    }

    /// <summary>
    /// Generic version of Insert
    /// </summary>
    /// <typeparam name="T">Type of the entity to be inserted</typeparam>
    /// <param name="entity">Instance of the entity to be inserted</param>
    public virtual void Insert<T>(T entity) where T : ModelBase
    {
        entity.Id = Guid.NewGuid();
        entity.IsActive = true;
        entity.DateCreated = DateTime.Now;
        _context.Add(entity);
    }

    /// <summary>
    /// Generic version of Update
    /// </summary>
    /// <typeparam name="T">Type of the entity to be updated</typeparam>
    /// <param name="entityToUpdate">The instance of the entity data to be updated</param>
    public virtual void Update<T>(T entityToUpdate) where T : ModelBase
    {
        entityToUpdate.DateModified = DateTime.Now;
        _context.Attach(entityToUpdate);
        _context.Entry(entityToUpdate).State = EntityState.Modified;
    }


    /// <summary>
    /// Soft deletes the entity class data with the given key.
    /// The row is found using Find() method, marked inactive and then sent to Update(entity).
    /// </summary>
    /// <param name="id">Primery Key of the Entity to be deleted</param>
    public virtual void Delete(object id)
    {
        // Find returns null for an unknown key, and the next line then throws a
        // NullReferenceException.
        var entityToDelete = _dbSet.Find(id);

        // soft delete section begin
        entityToDelete.IsActive = false;
        entityToDelete.DateModified = DateTime.Now;
        // Update sets DateModified again and marks every column modified.
        Update(entityToDelete);
        // soft delete section end
    }

    /// <summary>
    /// Deletes the row of the given Entity from the repository
    /// using entities primary key
    /// </summary>
    /// <param name="id">Primery Key of the Entity to be deleted</param>
    public virtual async Task HardDelete(object id)
    {
        // The row is only removed once the context is saved.
        var entityToDelete = await Find(id);

        // hard delete section begin
        _dbSet.Remove(entityToDelete);
        // hard delete section end
    }

    /// <summary>
    /// Deletes the entity from its database table using EntityFramework Remove Method
    /// If given entity's context state is previously set to detached, this method will
    /// fail. To resolve this issue, one can use any version of update method before
    /// calling this function to enable  entity context state to be set to valid value.
    /// </summary>
    /// <param name="entity">A valid Entity instance that contains valid values for the primary key.</param>
    public virtual void HardDelete(TEntity entity)
    {
        _dbSet.Remove(entity);
    }

    /// <summary>
    /// Using the given entity's primary key it updates the table or insert 
    /// a new row depending on the Primery Key's value
    /// </summary>
    /// <param name="entity">Entity to be added or updated</param>
    public virtual void AddOrUpdate(TEntity entity)
    {
        // Guid.Empty means new: any other Id is treated as an existing row, even if none is
        // stored, and the save then fails for that entity.
        if (entity.Id != Guid.Empty)
        {
            Update(entity);
            return;
        }

        Insert(entity);
    }

    /// <summary>
    /// Using the given entity's primary key it updates the table or insert 
    /// a new row depending on the Primery Key's value
    /// </summary>
    /// <param name="entity">Entity to be added or updated</param>
    public virtual void AddOrUpdate<T>(T entity) where T : ModelBase
    {
        if (entity.Id != Guid.Empty)
        {
            Update(entity);
            return;
        }

        Insert(entity);
    }
}
