using Autofac;
using DORDEBEX_Core.BaseRepository;

namespace DORDEBEX_Core.Extensions.AutofacManager
{
    /// <summary>
    /// Registers every IDependency class as its interfaces and RepositoryBase&lt;&gt; as
    /// IRepository&lt;&gt;, one instance a request.
    /// </summary>
    public class AutofacModuleRegister : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterGeneric(typeof(RepositoryBase<>)).As(typeof(IRepository<>)).InstancePerLifetimeScope();
            builder.RegisterAssemblyTypes(typeof(IDependency).Assembly)
                .Where(x => typeof(IDependency).IsAssignableFrom(x) && x.IsClass && !x.IsAbstract)
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
        }
    }
}
