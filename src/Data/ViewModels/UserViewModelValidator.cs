/*
 * Declares FluentValidation rules for UserViewModel. Each message is built by filling a localized
 * resource template with the field's display name and, for length rules, the limit.
 */
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Rendering;
using MimeKit.Tnef;
using Bridatec.Data.Models;
using Bridatec.Resources;

namespace Bridatec.Data.ViewModels
{
    public class UserViewModelValidator : AbstractValidator<UserViewModel>
    {
        public UserViewModelValidator()
        {

            RuleFor(Q => Q.NameSurname).NotEmpty().WithMessage(string.Format(Resources.App.Required, Resources.App.NameSurname));
            
            

          
            RuleFor(Q => Q.Email).NotEmpty().WithMessage(string.Format(Resources.App.Required, Resources.App.Email));
            RuleFor(Q => Q.Email).EmailAddress().WithMessage(string.Format(Resources.App.Required, Resources.App.Email));

            // All three password rules apply only when Id is null, so a model that carries an Id
            // skips every password check.
            RuleFor(Q => Q.Password).NotEmpty().When(x => !x.Id.HasValue).WithMessage(string.Format(Resources.App.Required, Resources.App.Password));

            // Together with the next rule, this bounds the length to 6 to 100 characters. A
            // 5-character password fails here, and a 101-character one fails the maximum rule.
            RuleFor(Q => Q.Password).MinimumLength(6).When(x => !x.Id.HasValue).WithMessage(string.Format(Resources.App.MinCharacter, Resources.App.Password, 6));
            RuleFor(Q => Q.Password).MaximumLength(100).When(x => !x.Id.HasValue).WithMessage(string.Format(Resources.App.MaxCharacter, Resources.App.Password, 100));


            // Each item in UserParameters is validated by the one
            // UserParameterUserViewModelValidator instance created here.
            RuleForEach(x => x.UserParameters)
                .SetValidator(new UserParameterUserViewModelValidator());


        }
    }
}
