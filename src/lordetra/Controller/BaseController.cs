/*
 * Pairs a model with a view for every controller. The parameterless constructor builds the model
 * through `Activator`, so `TModel` needs a public parameterless constructor. The view is created
 * lazily through `Locator` on the first `getView`. `setView` then binds events and hands over the
 * model.
 */
using System;
using lordetra.View;
using lordetra.Model;

namespace lordetra.Controller
{
    public abstract class BaseController<TModel, TView> where TModel : BaseModel
                                                    where TView : IBaseView
    {
        protected TModel m_model;
        protected TView m_view;

        /// <summary>
        /// Leaves `m_model` null, so a derived class using this constructor must assign the model
        /// before any view is created.
        /// </summary>
        public BaseController(bool initModelView) { }

        public BaseController()
        {            
            m_model = createDefaultModel();
        }

        private TModel createDefaultModel() {            
            return (TModel)Activator.CreateInstance(typeof(TModel));
        }

        public TModel getModel() {
            return m_model;
        }

        protected TView getView() {
            if (m_view == null)
            {
                setView((TView)Locator.CreateInstance(typeof(TView)));
            }
            return m_view;
        }

        public TView getViewTest()
        {
                // Unlike `getView`, this creates and binds a new view on every call, replacing
                // `m_view`.
                setView((TView)Locator.CreateInstance(typeof(TView)));
            
            return m_view;
        }
        /*
        ** BaseController oluşturulduğunda View'ı bind() methodu ile bağlamak için
        ** setView'ın override edilmemesi önemli.
        */
        protected virtual void setView(TView v)
        {
            m_view = v;
            // `m_view` must be assigned before `Bind`, because derived `Bind` methods subscribe to
            // its events, as `AppController` does.
            Bind();
            m_view.SetModel(m_model);
        }

        protected abstract void Bind();


        public virtual void View(bool visible)
        {
            getView().View(visible);
        }

    }
}
